/*
 * Lets a step read and write named variables as untyped objects.
 */
namespace Quicker.Public
{
    public interface IStepContext
    {
        object GetVarValue(string varName);
        void SetVarValue(string varName, object value);
    }
}
