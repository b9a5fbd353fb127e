using System;
using System.Reflection;

namespace Launcher
{
    /// <summary>
    /// Wraps a handler without keeping its target alive: Handler calls it while the target lives
    /// and does nothing once the target is collected.
    /// </summary>
    public class WeakEventHandler<TArgs>
    {
        private readonly WeakReference m_target;
        private readonly MethodInfo m_method;

        public WeakEventHandler(Action<object, TArgs> handler)
        {
            m_target = new WeakReference(handler.Target);
            m_method = handler.Method;
        }

        public void Handler(object sender, TArgs e)
        {
            var target = m_target.Target;
            if (target != null)
                m_method.Invoke(target, new object[] { sender, e });
        }
    }
}
