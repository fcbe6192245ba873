/*
 * Returns the name of the member that a lambda refers to, e.g. () => encodedCardNumber gives
 * "encodedCardNumber".
 */
using System;
using System.Linq.Expressions;

public static class MemberInfoGetting
{
    public static string GetMemberName<T>(Expression<Func<T>> memberExpression)
    {
        // A lambda body that is not a member access, such as a constant, makes this cast throw
        // InvalidCastException.
        var expressionBody = (MemberExpression)memberExpression.Body;
        return expressionBody.Member.Name;
    }
}
