using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace Matrix.Shared.ViewModels
{
    /// <summary>
    /// List of property selectors for T, built with the three constructors.
    /// </summary>
    public class Includes<T> : List<Expression<Func<T, object>>>
    {
        public Includes() : base() { }
        public Includes(IEnumerable<Expression<Func<T, object>>> list) : base(list) { }
        public Includes(params Expression<Func<T, object>>[] list) : base(list) { }
    }

    public static class ExtensionInclude
    {
        /// <summary>
        /// Resolves the property info of the member selected by the lambda expression.
        /// It throws ArgumentException if the lambda expression does not select a property of the owner class.
        /// </summary>
        /// <typeparam name="T">T is the owner class</typeparam>
        /// <param name="propertyLambda">Func that selects a property of owner class</param>
        /// <returns></returns>
        public static PropertyInfo GetPropertyInfo<T>(this Expression<Func<T, object>> propertyLambda)
        {
            Type type = typeof(T);      

            Expression body = propertyLambda.Body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert ? unary.Operand : propertyLambda.Body;
            if (!(body is MemberExpression member))
                throw new ArgumentException(string.Format("Expression '{0}' refers to a method, not a property.", propertyLambda.ToString()));

            // Field access also yields a MemberExpression, so it must be rejected here explicitly.
            if (!(member.Member is PropertyInfo propInfo))
                throw new ArgumentException(string.Format("Expression '{0}' refers to a field, not a property.", propertyLambda.ToString()));

            // Accepts properties reflected on T or on a base of T; any other type is rejected.
            if (type != propInfo.ReflectedType && !type.IsSubclassOf(propInfo.ReflectedType))
                throw new ArgumentException(string.Format("Expresion '{0}' refers to a property that is not from type {1}.", propertyLambda.ToString(), type));
            
            return propInfo;
        }
    }
}
