using Valvidor.Logging;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Base of the image checkers; holds the logger they report to.
    /// </summary>
    public class ImageChecker
    {
        protected Logger m_logger;

        public ImageChecker(Logger l)
        {
            m_logger = l;
        }
    }
}
