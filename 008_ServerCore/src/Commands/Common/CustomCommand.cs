/*
 * Base for multi-step commands whose steps are public methods tagged with StepAttribute. The
 * constructor scans the concrete type by reflection and maps each step number to its method and
 * its required context type. Execute looks up the current Step, checks the context, then invokes
 * that step's method with the thread. Subclasses advance Step and set NeedContext between runs,
 * and the administrator uses NeedContext to route the command.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using ServerCore.Commands.Common.CommandsExceptions;
using ServerCore.Threads.Common;

namespace ServerCore.Commands.Common
{
    public abstract class CustomCommand
    {
        /// <summary>
        /// Number of the step Execute runs next; it starts at 0 and only subclasses can change it.
        /// </summary>
        public int Step { get; protected set; }
        public CommandState State { get; set; }
        /// <summary>
        /// Context that every step after step 0 is checked against; the administrator also uses it
        /// to pick the thread that receives an InProgress command.
        /// </summary>
        public CustomContext NeedContext { get; protected set; }
        public long StartTicks { get; private set; }

        protected CustomCommand()
        {
            State = CommandState.NotStarted;
            // This runs inside the base constructor, but GetType() already returns the concrete
            // subclass, so its step methods are registered before the subclass constructor body
            // runs.
            FillStepList();
        }

        private readonly Dictionary<int, MethodInfo> stepMethods = new Dictionary<int, MethodInfo>();
        private readonly Dictionary<int, Type> stepContexts = new Dictionary<int, Type>();

        private void FillStepList()
        {
            // DeclaredOnly limits the scan to methods declared on the concrete class, so step
            // methods inherited from an intermediate base class are not registered.
            MethodInfo[] allMethods = GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (MethodInfo info in allMethods)
            {
                object[] attributes = info.GetCustomAttributes(typeof(StepAttribute), false);
                if (attributes.Length == 0)
                {
                    continue;
                }
                StepAttribute step = (StepAttribute)attributes[0];
                ParameterInfo[] methodParams = info.GetParameters();
                if (methodParams.Length == 0)
                {
                    continue;
                }
                // The first parameter must be CustomThread, derive from it or be an interface;
                // otherwise the method is skipped silently.
                if (!typeof(CustomThread).IsAssignableFrom(methodParams[0].ParameterType) && !methodParams[0].ParameterType.IsInterface)
                {
                    continue;
                }
                // Dictionary.Add throws ArgumentException when two methods share a step number, so
                // a duplicate makes construction fail.
                stepMethods.Add(step.Step, info);
                stepContexts.Add(step.Step, step.ThreadContext);
            }
        }

        public virtual void Execute(CustomThread thread)
        {
            State = CommandState.InProgress;

            try
            {
                if (!stepContexts.ContainsKey(Step))
                {
                    throw new NoStepException(CommandDescription(), Step);
                }
                // For example, a step declared for ContextAdministrator passes with a
                // ContextAdministrator or any subclass of it, and throws WrongContextException for
                // any other context.
                Type needContext = stepContexts[Step];
                // For step 0 the executing thread's own context is checked; later steps use
                // NeedContext, and if it was never set the null check below throws.
                CustomContext currentContext = Step == 0 ? thread.Context() : NeedContext;
                if (currentContext == null)
                {
                    throw new CustomCommandException("Требуемый контекст для команды \"" + CommandDescription() +
                                                     "\" не может быть пустым.");
                }
                else if (currentContext.GetType() != needContext && !currentContext.GetType().IsSubclassOf(needContext))
                {
                    throw new WrongContextException(CommandDescription(), currentContext.ToString(),
                        needContext.ToString());
                }
                // Only the thread is passed, so a step method that takes more parameters fails
                // here; exceptions thrown inside a step arrive wrapped in
                // TargetInvocationException.
                stepMethods[Step].Invoke(this, new object[] { thread });
            }
            catch (Exception e)
            {
                OnError(e);
                // State is not changed here on failure; OnError is the subclass hook that runs
                // before the original exception propagates.
                throw;
            }
        }

        public virtual void Initialize()
        {
            // Start time as local wall-clock ticks of 100 nanoseconds.
            StartTicks = DateTime.Now.Ticks;
        }

        public abstract long CommandTimeout();

        public abstract string CommandDescription();

        protected virtual void OnError(Exception exception)
        {
        }
    }
}
