/*
 * Marks a public instance method as a numbered step of a command and names the context type that
 * step needs.
 */
using System;

namespace ServerCore.Commands.Common
{
    public class StepAttribute : Attribute
    {
        public readonly Type ThreadContext;
        public readonly int Step;

        public StepAttribute(int step, Type context)
        {
            Step = step;
            ThreadContext = context;
        }
    }
}
