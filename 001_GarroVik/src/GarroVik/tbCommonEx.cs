/*
 * Subclass of tbCommon that adds nothing beyond a public parameterless constructor.
 */
using SeldeVia;

namespace GarroVik
{
    public class tbCommonEx : tbCommon
    {
        public tbCommonEx()
        {
        }
    }
}
