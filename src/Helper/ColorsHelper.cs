/*
 * A lazily created singleton that looks up brushes by resource key in the running application's
 * resources; the check repeated inside the lock ensures that first calls from several threads at
 * once still create one instance.
 */
using System.Windows;
using System.Windows.Media;

namespace iAnyGo.Helper
{
    public class ColorsHelper
    {
        static ColorsHelper Instance = null;

        private static readonly object _lock = new object();

        public static ColorsHelper GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    if (Instance == null)
                    {
                        Instance = new ColorsHelper();
                    }
                }
            }
            return Instance;
        }

        private ColorsHelper() { }

        /// <summary>
        /// The brush resource of that key from the application's resources, or null.
        /// </summary>
        public Brush GetColorBrush(string key)
        {
            return Application.Current.TryFindResource(key) as Brush;
        }
    }
}
