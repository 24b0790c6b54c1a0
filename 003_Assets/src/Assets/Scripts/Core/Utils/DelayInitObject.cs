/*
 * Defers creating an object until its first use.
 */
using System;

namespace Assets.Scripts.Core.Utils
{
    public class DelayInitObject<T> where T : class
    {
        readonly Func<T> initializer;
        private T instance;
        public T Instance
        {
            get {
                // A null result is not cached, so the initializer runs again on the next access.
                if (instance == null) {
                    instance = initializer();
                }
                return instance;
            }
        }
        /// <summary>
        /// Lets the wrapper be used where T is expected, which triggers creation.
        /// </summary>
        public static implicit operator T(DelayInitObject<T> o) => o.Instance;

        public DelayInitObject(Func<T> initializer)
        {
            this.initializer = initializer;
        }
    }
}
