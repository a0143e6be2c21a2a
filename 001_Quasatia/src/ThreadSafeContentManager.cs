/*
 * Wraps XNA's ContentManager so asset loads run one at a time, letting several threads call Load
 * without overlapping.
 */
using System;

using Microsoft.Xna.Framework.Content;

namespace Quasatia
{
    public class ThreadSafeContentManager : ContentManager
    {
        /// <summary>
        /// Static, so every instance shares this lock and loads through different managers also
        /// wait on each other.
        /// </summary>
        private static object _lockObject = new object();

        public ThreadSafeContentManager(IServiceProvider provider, string rootDir)
            : base(provider, rootDir)
        {
        }

        public override T Load<T>(string assetName)
        {
            lock (_lockObject)
            {
                return base.Load<T>(assetName);
            }
        }
    }
}
