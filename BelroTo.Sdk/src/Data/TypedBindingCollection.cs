/*
 * Offers the same operations as BindingCollection but takes property names from lambda expressions
 * such as s => s.Title instead of strings. It then forwards each call to the wrapped collection.
 * TTarget only types the target-side lambdas, and names are resolved against whatever target the
 * wrapped collection was created with. Overloads without forceUpdate pass true, and those without
 * a formatter pass null.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace BelroTo.Sdk.Data
{
    public class TypedBindingCollection<TTarget>
    {
        /// <summary>
        /// The wrapped collection that holds all bindings and subscriptions. Collection exposes it,
        /// so string-based calls can be made on the same state.
        /// </summary>
        private BindingCollection _collection;

        public TypedBindingCollection(BindingCollection collection)
        {
            _collection = collection;
        }

        public BindingCollection Collection
        {
            get { return _collection; }
        }

        public void Add<TSource>(TSource source)
            where TSource : INotifyPropertyChanged
        {
            _collection.Add(source, true);
        }

        public void Add<TSource>(TSource source, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            _collection.Add(source, forceUpdate);
        }

        public void Remove<TSource>(TSource source)
            where TSource : INotifyPropertyChanged
        {
            _collection.Remove(source);
        }

        public void Add<TSource, TSourceProperty, TTargetProperty>(TSource source, Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty)
            where TSource : INotifyPropertyChanged
        {
            Add(source, sourceProperty, targetProperty, true);
        }

        /// <summary>
        /// Lambdas are reduced to names before forwarding, so a property missing on either side
        /// surfaces as the ArgumentException thrown by BindingCollection.
        /// </summary>
        public void Add<TSource, TSourceProperty, TTargetProperty>(TSource source, Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            string sourcePropertyName = GetMemberName(sourceProperty);
            string targetPropertyName = GetMemberName(targetProperty);
            _collection.Add(source, sourcePropertyName, targetPropertyName, forceUpdate);
        }

        public void Add<TSource, TSourceProperty, TTargetProperty>(TSource source, Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty, Func<object, object> formatter)
            where TSource : INotifyPropertyChanged
        {
            Add(source, sourceProperty, targetProperty, formatter, true);
        }

        public void Add<TSource, TSourceProperty, TTargetProperty>(TSource source, Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty, Func<object, object> formatter, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            string sourcePropertyName = GetMemberName(sourceProperty);
            string targetPropertyName = GetMemberName(targetProperty);
            _collection.Add(source, sourcePropertyName, targetPropertyName, formatter, forceUpdate);
        }

        /// <summary>
        /// Type-wide binding: no instance is passed, so nothing is subscribed or updated until a
        /// TSource is added.
        /// </summary>
        public void Add<TSource, TSourceProperty, TTargetProperty>(Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty)
            where TSource : INotifyPropertyChanged
        {
            string sourcePropertyName = GetMemberName(sourceProperty);
            string targetPropertyName = GetMemberName(targetProperty);
            _collection.Add<TSource>(sourcePropertyName, targetPropertyName);
        }

        public void Add<TSource, TSourceProperty, TTargetProperty>(Expression<Func<TSource, TSourceProperty>> sourceProperty, Expression<Func<TTarget, TTargetProperty>> targetProperty, Func<object, object> formatter)
            where TSource : INotifyPropertyChanged
        {
            string sourcePropertyName = GetMemberName(sourceProperty);
            string targetPropertyName = GetMemberName(targetProperty);
            _collection.Add<TSource>(sourcePropertyName, targetPropertyName, formatter);
        }

        /// <summary>
        /// Takes the name of the outermost member in the lambda body, so x =&gt; x.Address.City
        /// gives "City", which is then looked up directly on the source type. A body that is not a
        /// member access, such as a method call, makes the as-cast null, and reading Member throws
        /// NullReferenceException.
        /// </summary>
        private static string GetMemberName<TClass, TProperty>(Expression<Func<TClass, TProperty>> action)
        {
            return (action.Body as MemberExpression).Member.Name;
        }
    }
}
