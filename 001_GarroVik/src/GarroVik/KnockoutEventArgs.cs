/*
 * Empty payload; its type alone selects the matching OnEvent handlers on EventBus.
 */
namespace GarroVik
{
    public class KnockoutEventArgs
    {
        public KnockoutEventArgs()
        {

        }
    }
}
