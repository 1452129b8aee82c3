/*
 * Base for thread contexts; equality, hash code and ToString all come from ContextName, so
 * contexts with equal names count as the same dictionary key.
 */
namespace ServerCore.Threads.Common
{
    public abstract class CustomContext
    {
        public abstract string ContextName();

        public override string ToString()
        {
            return ContextName();
        }

        public override bool Equals(object obj)
        {
            CustomContext customContextObj = obj as CustomContext;
            return customContextObj != null && ContextName() == customContextObj.ContextName();
        }

        public override int GetHashCode()
        {
            return ContextName().GetHashCode();
        }
    }
}
