/*
 * Builds LINQ predicate expressions over T at runtime. GetExpression turns a property name, a
 * value and a comparison name into a lambda that calls one of the generic comparison helpers
 * below. Compose and its And, Or and Add wrappers merge two such lambdas by rebinding the second
 * one's parameter to the first one's with ParameterRebinder, so the result keeps a single
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Matrix.Shared.ViewModels
{
    public static class Utility
    {
        /// <summary>
        /// Parameters are paired by position, so second needs at least as many parameters as first;
        /// the merged body is wrapped with first's parameters.
        /// </summary>
        public static Expression<T> Compose<T>(this Expression<T> first, Expression<T> second, Func<Expression, Expression, Expression> merge)
        {
            var map = first.Parameters.Select((f, i) => new { f, s = second.Parameters[i] }).ToDictionary(p => p.s, p => p.f);
            var secondBody = ParameterRebinder.ReplaceParameters(map, second.Body);
            return Expression.Lambda<T>(merge(first.Body, secondBody), first.Parameters);
        }
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            // Expression.And and Expression.Or are the non-short-circuit operators, so both sides
            // are evaluated.
            return first.Compose(second, Expression.And);
        }
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second)
        {
            return first.Compose(second, Expression.Or);
        }
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, string propertyName, object value, string comparison = "Equal")
        {
            return first.Compose(GetExpression<T>(propertyName, value, comparison), Expression.Or);
        }
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, string propertyName, object value, string comparison = "Equal")
        {
            return first.Compose(GetExpression<T>(propertyName, value, comparison), Expression.And);
        }
        public static Expression<Func<T, bool>> Or<T>(this Expression<Func<T, bool>> first, string propertyName, object value, Comparison comparison)
        {
            return first.Compose(GetExpression<T>(propertyName, value, comparison), Expression.Or);
        }
        public static Expression<Func<T, bool>> And<T>(this Expression<Func<T, bool>> first, string propertyName, object value, Comparison comparison)
        {
            return first.Compose(GetExpression<T>(propertyName, value, comparison), Expression.And);
        }
        public static Expression<Func<T, bool>> Add<T>(this Expression<Func<T, bool>> first, Expression<Func<T, bool>> second, bool and = true)
        {
            if (!and)
                return first.Compose(second, Expression.Or);
            return first.Compose(second, Expression.And);

        }
        public static Expression<Func<T, bool>> GetExpression<T>(string propertyName, object value, string query="Equal")
        {
            // A null value yields an always-true lambda, so an unset filter field drops out of an
            // And chain.
            if (value == null)
            {
                return x => true;
            }
            var parameter = Expression.Parameter(typeof(T));
            // Throws ArgumentException when T has no property with that name.
            var property = Expression.Property(parameter, propertyName);
            // The value is converted to the property's type, for example an int 5 for an int?
            // property; a type with no conversion throws InvalidOperationException.
            var constant = Expression.Convert(Expression.Constant(value), property.Type);
            // query names a generic method of Utility closed over the property type: "GreaterThan"
            // on an int Age with 18 gives x => Utility.GreaterThan<int>(x.Age, 18).
            return Expression.Lambda<Func<T, bool>>(
            Expression.Call(typeof(Utility),query,new Type[] { property.Type }, property, constant), parameter);
        }
        public static Expression<Func<T, bool>> GetExpression<T>(string propertyName, object value, Comparison comparison)
        {
            // The Comparison member's name is the string that selects the helper method, so the
            // names must match.
            return Utility.GetExpression<T>(propertyName, value, Enum.GetName(typeof(Comparison), comparison));
        }
        public static Expression<Func<T, bool>> GetExpression<T>(this Comparison comparison, string propertyName, object value)
        {
            return Utility.GetExpression<T>(propertyName, value, comparison);
        }
        #region equalities
        /// <summary>
        /// Needs non-generic IComparable on a: other types throw InvalidCastException, and a null a
        /// throws NullReferenceException.
        /// </summary>
        public static bool GreaterThan<T>(T a, T b)
        {
            return ((IComparable)a).CompareTo(b) > 0;
        }
        public static bool GreaterThanOrEqual<T>(T a, T b)
        {
            // > -1 equals >= 0 for the integer result: CompareTo -3 gives false, while 0 and 2
            // give true.
            return ((IComparable)a).CompareTo(b) > -1;
        }
        public static bool LessThan<T>(T a, T b)
        {
            return ((IComparable)a).CompareTo(b) < 0;
        }
        public static bool LessThanOrEqual<T>(T a, T b)
        {
            return ((IComparable)a).CompareTo(b) < 1;
        }
        public static bool NotEqual<T>(T a, T b)
        {
            return !a.Equals(b);
        }
        public static bool Equal<T>(T a, T b)
        {
            return a.Equals(b);
        }

        public static bool Contains<T>(T a, T b)
        {
            // Compares the string forms, so the number 1234 contains 23.
            return a.ToString().Contains(b.ToString());
        }
        public static bool StartsWith<T>(T a, T b)
        {
            return a.ToString().StartsWith(b.ToString());
        }

        public static bool EndsWith<T>(T a, T b)
        {
            return a.ToString().EndsWith(b.ToString());
        }
        #endregion
    }

    /// <summary>
    /// Rewrites an expression tree, swapping each parameter found in the map for its mapped
    /// parameter and leaving every other node as it is; a null map replaces nothing.
    /// </summary>
    public class ParameterRebinder : ExpressionVisitor
    {
        private readonly Dictionary<ParameterExpression, ParameterExpression> map;

        public ParameterRebinder(Dictionary<ParameterExpression, ParameterExpression> map)
        {
            this.map = map ?? new Dictionary<ParameterExpression, ParameterExpression>();
        }

        public static Expression ReplaceParameters(Dictionary<ParameterExpression, ParameterExpression> map, Expression exp)
        {
            return new ParameterRebinder(map).Visit(exp);
        }

        protected override Expression VisitParameter(ParameterExpression p)
        {
            ParameterExpression replacement;
            if (map.TryGetValue(p, out replacement))
            {
                p = replacement;
            }
            return base.VisitParameter(p);
        }
    }
}
