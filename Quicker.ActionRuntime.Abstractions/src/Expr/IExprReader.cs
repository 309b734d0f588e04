/*
 * Expression access for actions: assign a variable, compute or evaluate an expression, or read the
 * result as a bool, long, double or string.
 */
namespace Quicker.ActionRuntime.Abstractions.Operations.Expr;

public interface IExprReader
{
    void Assign(string varKey, object value);
    object Compute(string expression, bool evalVariables = true);
    object Eval(string expression);
    bool Bool(string expression);
    long I64(string expression);
    double Num(string expression);
    string Str(string expression);
}
