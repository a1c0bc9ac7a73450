// Stand-in for Tekla Structures' Open API (Tekla.Structures.Plugins): only what ElementArea, its host and tests call.
using System;
using System.Collections.Generic;

namespace Tekla.Structures.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
        /// <summary>
        /// The name is dropped here; in Tekla Structures it is the name under which the plug-in is
        /// registered and called.
        /// </summary>
        public PluginAttribute(string name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class InputObjectDependencyAttribute : Attribute
    {
        public InputObjectDependencyAttribute(PluginBase.InputObjectDependency dependency)
        {
        }
    }

    public abstract class PluginBase
    {
        public enum InputObjectDependency
        {
            INDEPENDENT,
        }

        public class InputDefinition
        {
            private readonly Identifier _input;

            public InputDefinition(Identifier input)
            {
                _input = input;
            }

            public object GetInput()
            {
                return _input;
            }
        }

        public abstract List<InputDefinition> DefineInput();

        public abstract bool Run(List<InputDefinition> input);
    }
}
