/*
 * Stand-in for the native FxGen texture engine, which is a renderer and is not rebuilt here. It
 * offers only what FxGen.cs calls: an engine pointer, and xp, which "renders" a project file into a
 * bitmap in unmanaged memory. The project file is plain text: its first two numbers are the width
 * and height, the numbers after them the pixels row by row; missing pixels are 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

public struct NEngineOp
{
}

/// <summary>
/// The native bitmap as FxGen.cs reads it: the pixel pointer at byte 312, then width and height.
/// </summary>
public unsafe struct NBitmap
{
    private fixed byte _engineData[312];
    public uint* Pixels;
    public int Width;
    public int Height;
}

public static unsafe class Module1
{
    public static NEngineOp* gNFxGen_GetEngine()
    {
        return (NEngineOp*)Marshal.AllocHGlobal(sizeof(NEngineOp));
    }

    public static NBitmap* xp(NEngineOp* engine, sbyte* path)
    {
        string[] numbers = File.ReadAllText(new string(path)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        NBitmap* bitmap = (NBitmap*)Marshal.AllocHGlobal(sizeof(NBitmap));
        bitmap->Width = int.Parse(numbers[0]);
        bitmap->Height = int.Parse(numbers[1]);
        int count = bitmap->Width * bitmap->Height;
        bitmap->Pixels = (uint*)Marshal.AllocHGlobal(count * sizeof(uint));
        for (int i = 0; i < count; i++)
            bitmap->Pixels[i] = (i + 2 < numbers.Length) ? uint.Parse(numbers[i + 2]) : 0;
        return bitmap;
    }
}
