/// <summary>
/// Greet returns a fixed greeting ending in six times seven, 42.
/// </summary>
public class Hello
{
    public static string Greet()
    {
        return "Hello from a Dalledex script: 6 * 7 = " + (6 * 7);
    }
}
