/*
 * Builds expression predicates: True starts a chain and And extends it, joining the bodies with a
 * short-circuit AND. And invokes the right lambda with the left lambda's parameter instead of
 * rebinding its body.
 */
using System;
using System.Linq.Expressions;

namespace SelraBex.Lib.Utils
{
    public static class PredicateBuilder
    {
        public static Expression<Func<T, bool>> True<T>() => item => true;

        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> left, Expression<Func<T, bool>> right)
        {
            var invokedRight = Expression.Invoke(right, left.Parameters);
            return Expression.Lambda<Func<T, bool>>(Expression.AndAlso(left.Body, invokedRight), left.Parameters);
        }
    }
}
