/*
 * Three operation kinds: DELETE 0, INSERT 1, EQUAL 2.
 */
namespace GarroVik
{
    public enum Operation
    {
        DELETE = 0,
        INSERT = 1,
        EQUAL = 2
    }
}
