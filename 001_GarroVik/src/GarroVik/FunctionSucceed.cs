/*
 * Three-way outcome: None 0, Succeed 1, Failure 2.
 */
namespace GarroVik
{
    public enum FunctionSucceed
    {
        None = 0,
        Succeed = 1,
        Failure = 2
    }
}
