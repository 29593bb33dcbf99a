/*
 * Defines an internal ImageChecker subtype that only passes a logger to its base and adds no
 * behaviour of its own.
 */
using Valvidor.Logging;

namespace Valvidor.Isofs
{
    internal class IsoImageChecker : ImageChecker
    {
        public IsoImageChecker(Logger l)
            : base(l)
        {
        }
    }
}
