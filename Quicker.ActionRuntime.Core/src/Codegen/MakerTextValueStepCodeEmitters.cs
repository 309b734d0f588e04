/*
 * Emits C# statements for steps that store a value into a variable: a plain assignment, a compute
 * expression, and an expression handed to ctx.Expr.Eval. Each emitter resolves its output key
 * first and returns nothing when it is empty. After the value statements, it appends an assignment
 * of isSuccess = true when that output is connected.
 */
using Quicker.ActionRuntime.Abstractions.Compilation;
using Quicker.ActionRuntime.Abstractions.Models;

namespace Quicker.ActionRuntime.Core.Codegen;

public sealed class AssignValueStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:assign";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var target = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(target))
        {
            return Array.Empty<string>();
        }

        var input = StepCodegenHelper.EmitInputExpression(step, "input");
        // The input expression is assigned directly, with no Convert call, so the variable
        // receives the value in whatever type the input expression has.
        var statements = new List<string> { StepCodegenHelper.EmitVarSetStatement(target, input) };

        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}

public sealed class ComputeStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:compute";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var target = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(target))
        {
            return Array.Empty<string>();
        }

        var rhs = StepCodegenHelper.EmitComputeRhs(step, "expression");
        // EmitExprAssignStatements returns a sequence of statements, so the list is seeded from it
        // rather than built around a single assignment. The right-hand side comes from
        // EmitComputeRhs.
        var statements = new List<string>(StepCodegenHelper.EmitExprAssignStatements(target, rhs));

        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}

public sealed class EvalExpressionStepCodeEmitter : IStepCodeEmitter
{
    public string StepRunnerKey => "sys:evalexpression";

    public IReadOnlyList<string> EmitStatements(ActionStep step)
    {
        var target = StepCodegenHelper.EmitOutputVarKey(step, "output");
        if (string.IsNullOrEmpty(target))
        {
            return Array.Empty<string>();
        }

        var expression = StepCodegenHelper.EmitExpressionInput(step, "expression");
        // The expression is wrapped in ctx.Expr.Eval, so evaluation happens at run time through
        // that service.
        var statements = new List<string>(StepCodegenHelper.EmitExprAssignStatements(target, "ctx.Expr.Eval(" + expression + ")"));

        var successKey = StepCodegenHelper.EmitOutputVarKey(step, "isSuccess");
        if (!string.IsNullOrEmpty(successKey))
        {
            statements.Add(StepCodegenHelper.EmitVarSetStatement(successKey, "true"));
        }

        return statements;
    }
}
