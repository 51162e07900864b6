/*
 * Raises PropertyChanged with the property name taken from a lambda such as x => x.Name instead of
 * a string literal.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BelroTo.Sdk
{
    public static class PropertyChangedExtensions
    {
        public static void Invoke<TSender, TSenderProperty>(this PropertyChangedEventHandler handler, TSender sender, Expression<Func<TSender, TSenderProperty>> property)
        {
            if (handler != null) handler(sender, new PropertyChangedEventArgs(GetMemberName(property)));
        }

        static string GetMemberName<TClass, TProperty>(Expression<Func<TClass, TProperty>> action)
        {
            // The lambda body must be a direct member access; for any other body the as-cast
            // yields null.
            return (action.Body as MemberExpression).Member.Name;
        }
    }
}
