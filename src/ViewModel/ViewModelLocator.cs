/*
 * Keeps one lazily created ViewModelLocator for the process, built in GetInstance under
 * double-checked locking, and hands out one InstallComponentViewModel created on first read and
 * reused afterwards.
 */
namespace iAnyGo.ViewModel
{
    public class ViewModelLocator
    {
        static ViewModelLocator Instance = null;

        public static ViewModelLocator GetInstance()
        {
            if (Instance == null)
            {
                lock (_lock)
                {
                    // The second check inside the lock stops two threads that both saw null from
                    // each building an instance.
                    if (Instance == null)
                    {
                        Instance = new ViewModelLocator();
                    }
                }
            }
            return Instance;
        }

        private static readonly object _lock = new object();

        public InstallComponentViewModel InstallComponent
        {
            get
            {
                if (installComponent == null)
                {
                    installComponent = new InstallComponentViewModel();
                }
                return installComponent;
            }
        }

        InstallComponentViewModel installComponent = null;

        private ViewModelLocator() { }
    }
}
