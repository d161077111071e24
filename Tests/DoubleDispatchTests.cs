/*
 * Tests the double-dispatch plugin, which is loaded by a core configuration naming its assembly.
 * Its factory builds services that choose a method by the runtime types of both the argument and
 * the target object. The dispatch tests run once with the dictionary memory implementation and
 * once with the list one. The nested shape and renderer classes form the hierarchies that dispatch
 * resolves over: one renderer hides Renderer.Draw(Shape) with new, another has a Draw whose second
 * parameter is object, and some classes declare nothing of their own.
 */
using System;
using Dalledex.Core;
using Dalledex.DoubleDispatcher;
using Xunit;
using MemoryImplementation = Dalledex.DoubleDispatcher.DoubleDispatchServiceFactory.MemoryImplementation;

namespace Dalledex.Tests
{
    public class DoubleDispatchTests : TempFolder
    {
        public interface IShape { }
        public class Shape : IShape { }
        public class Circle : Shape { }
        public class Square : Shape { }
        public class Triangle : IShape { }

        public interface IRenderer
        {
            /// <summary>
            /// The interface declares only Draw(Shape, int), yet dispatch through it still reaches
            /// the other Draw overloads of the runtime class.
            /// </summary>
            string Draw(Shape shape, int size);
        }

        public class Renderer : IRenderer
        {
            public string Draw(Shape shape, int size) { return "shape " + size; }
            public string Draw(Circle circle, int size) { return "circle " + size; }
            public string Draw(IShape shape, int size) { return "any shape"; }
        }

        public class FancyRenderer : Renderer
        {
            /// <summary>
            /// This declaration hides Renderer's Draw(Shape, int) rather than overriding it.
            /// Dispatch still chooses it for FancyRenderer and its subclass, even when the argument
            /// is a Circle.
            /// </summary>
            public new string Draw(Shape shape, int size) { return "fancy shape"; }
            /// <summary>
            /// The object parameter still accepts the int size, so a Square sent to a FancyRenderer
            /// comes here.
            /// </summary>
            public string Draw(Square square, object size) { return "fancy square " + size; }
        }

        public class FancyLeafRenderer : FancyRenderer { }

        public class PlainRenderer : Renderer { }

        /// <summary>
        /// The configuration references the dispatcher assembly by its file location and loads its
        /// plugin at stage 0. The factory is then read back from the root as a service.
        /// </summary>
        DoubleDispatchServiceFactory StartFactory(out DalledexRootServiceProvider root)
        {
            root = Start("<Core Mode='ByTypes'><References Path='.'><Assembly>" + typeof(DoubleDispatchServiceFactory).Assembly.Location +
                "</Assembly></References><Plugins Stage='0'><Plugin>Dalledex.DoubleDispatcher.DoubleDispatchServicePlugin</Plugin></Plugins></Core>");
            return root.GetService<DoubleDispatchServiceFactory>();
        }

        [Fact]
        public void ThePluginsFactoryRegistersDispatchersAsServices()
        {
            DalledexRootServiceProvider root;
            DoubleDispatchServiceFactory factory = StartFactory(out root);

            // Passing true registers the created service with the root. The two Throws lines show
            // that a target type with no such method, or an unknown method name, is refused with
            // ArgumentException.
            IDoubleDispatchService<Shape, Renderer, int, string> service = factory.CreateDispatchService<Shape, Renderer, int, string>("Draw", true);
            Assert.Equal("Draw", service.MethodName);
            Assert.Same(service, root.GetService<IDoubleDispatchService<Shape, Renderer, int, string>>());
            Assert.Throws<ArgumentException>(() => factory.CreateDispatchService<Shape, string, int, string>("Draw", MemoryImplementation.List, false));
            Assert.Throws<ArgumentException>(() => factory.CreateDispatchService<Shape, Renderer, int, string>("Paint", MemoryImplementation.Dictionary, false));
        }

        [Theory]
        [InlineData(MemoryImplementation.Dictionary)]
        [InlineData(MemoryImplementation.List)]
        public void ExecuteCallsTheClosestMethodOfBothRuntimeTypes(MemoryImplementation implementation)
        {
            DalledexRootServiceProvider root;
            IDoubleDispatchService<Shape, Renderer, int, string> dispatch =
                StartFactory(out root).CreateDispatchService<Shape, Renderer, int, string>("Draw", implementation, false);

            // FancyLeafRenderer declares nothing, but inherits FancyRenderer's Draw(Shape). That
            // method wins over Renderer's closer Draw(Circle), so the target's most derived
            // declaring class counts before how closely the argument matches.
            Assert.Equal("fancy shape", dispatch.Execute(new Circle(), new FancyLeafRenderer(), 0));
            // PlainRenderer declares nothing, so the choice falls to Renderer, where Draw(Circle)
            // matches the Circle exactly.
            Assert.Equal("circle 1", dispatch.Execute(new Circle(), new PlainRenderer(), 1));
            Assert.Equal("circle 2", dispatch.Execute(new Circle(), new Renderer(), 2));
            Assert.Equal("shape 3", dispatch.Execute(new Square(), new Renderer(), 3));
            // A null argument resolves as the declared argument type, Shape.
            Assert.Equal("shape 4", dispatch.Execute(null, new Renderer(), 4));
            Assert.Equal("fancy shape", dispatch.Execute(new Circle(), new FancyRenderer(), 5));
            Assert.Equal("shape 6", dispatch.Execute(new Square(), new PlainRenderer(), 6));
            Assert.Equal("circle 7", dispatch.Execute(new Circle(), new PlainRenderer(), 7));
            Assert.Equal("circle 8", dispatch.Execute(new Circle(), new PlainRenderer(), 8));
            Assert.Equal("fancy square 9", dispatch.Execute(new Square(), new FancyRenderer(), 9));
        }

        [Theory]
        [InlineData(MemoryImplementation.Dictionary)]
        [InlineData(MemoryImplementation.List)]
        public void APairWithNoMethodGivesTheDefault(MemoryImplementation implementation)
        {
            DalledexRootServiceProvider root;
            DoubleDispatchServiceFactory factory = StartFactory(out root);
            IDoubleDispatchService<IShape, Renderer, int, string> dispatch =
                factory.CreateDispatchService<IShape, Renderer, int, string>("Draw", implementation, false);

            // With IShape as the declared argument type, a null argument picks Draw(IShape).
            Assert.Equal("any shape", dispatch.Execute(null, new Renderer(), 1));
            Assert.Equal("circle 1", dispatch.Execute(new Circle(), new Renderer(), 1));
            // Triangle implements IShape but is not a Shape, and the expected result is the
            // default null, not Draw(IShape).
            Assert.Null(dispatch.Execute(new Triangle(), new Renderer(), 1));

            // The declared target type is an interface, and the runtime PlainRenderer still
            // resolves to Draw(Circle), which IRenderer does not declare.
            IDoubleDispatchService<Shape, IRenderer, int, string> byInterface =
                factory.CreateDispatchService<Shape, IRenderer, int, string>("Draw", implementation, false);
            Assert.Equal("circle 2", byInterface.Execute(new Circle(), new PlainRenderer(), 2));
        }
    }
}
