/*
 * Keeps one target object in step with any number of INotifyPropertyChanged sources. A binding is
 * stored either for one source instance or for one exact source type. Either way, a source must
 * still be added with Add(source) before it is subscribed. Each PropertyChanged event then runs
 * Update for every binding whose source and source property name match. Property descriptor lists
 * come from a static cache, guarded by a lock and shared by all instances. With forceUpdate,
 * adding a source pushes all of its bindings at once.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;

#endregion

namespace BelroTo.Sdk.Data
{
    public class BindingCollection
    {
        /// <summary>
        /// The object every binding writes to; it stays fixed for the life of the collection.
        /// </summary>
        private readonly object _target;
        /// <summary>
        /// These are the sources that are currently subscribed. The Contains check in Add keeps
        /// each source here at most once, so its handler is attached only once.
        /// </summary>
        private readonly List<object> _sources;
        /// <summary>
        /// The target's descriptors, resolved once, against which target property names are looked
        /// up.
        /// </summary>
        private readonly PropertyDescriptorCollection _properties;

        /// <summary>
        /// Bindings tied to one source object, matched against the sender by reference.
        /// </summary>
        private readonly List<Tuple<object, Binding>> _instanceBindings;
        /// <summary>
        /// Bindings tied to a source type, matched by exact runtime type, so a subclass of TSource
        /// does not match.
        /// </summary>
        private readonly List<Tuple<Type, Binding>> _typeBindings;

        /// <summary>
        /// One cache is shared by every instance on every thread, hence the lock in GetProperties.
        /// Entries are added and never removed.
        /// </summary>
        private static readonly Dictionary<Type, PropertyDescriptorCollection> _propertiesCache = new Dictionary<Type, PropertyDescriptorCollection>();

        /// <summary>
        /// _target.GetType() throws NullReferenceException when target is null, so a collection
        /// cannot be built without a target.
        /// </summary>
        public BindingCollection(object target)
        {
            _target = target;
            _sources = new List<object>();
            _properties = GetProperties(_target.GetType());

            _instanceBindings = new List<Tuple<object, Binding>>();
            _typeBindings = new List<Tuple<Type, Binding>>();
        }

        public void Add<TSource>(TSource source)
            where TSource : INotifyPropertyChanged
        {
            Add(source, true);
        }

        /// <summary>
        /// Subscribing and updating are separate steps. A source that was already added is not
        /// subscribed again, but forceUpdate still reapplies all of its bindings, for example after
        /// new bindings were added.
        /// </summary>
        public void Add<TSource>(TSource source, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            if (!_sources.Contains(source))
            {
                _sources.Add(source);
                source.PropertyChanged += SourcePropertyChanged;
            }

            if (forceUpdate)
                SourceChanged(source);
        }

        /// <summary>
        /// Detaches the handler and drops the source from _sources; a source that was never added
        /// is ignored.
        /// </summary>
        public void Remove<TSource>(TSource source)
            where TSource : INotifyPropertyChanged
        {
            if (_sources.Contains(source))
            {
                _sources.Remove(source);
                source.PropertyChanged -= SourcePropertyChanged;
            }
        }

        public void Add<TSource>(TSource source, string sourcePropertyName, string targetPropertyName)
            where TSource : INotifyPropertyChanged
        {
            Add(source, sourcePropertyName, targetPropertyName, true);
        }

        public void Add<TSource>(TSource source, string sourcePropertyName, string targetPropertyName, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            Add(source, sourcePropertyName, targetPropertyName, null, forceUpdate);
        }

        public void Add<TSource>(TSource source, string sourcePropertyName, string targetPropertyName, Func<object, object> formatter)
            where TSource : INotifyPropertyChanged
        {
            Add(source, sourcePropertyName, targetPropertyName, formatter, true);
        }

        /// <summary>
        /// The binding is built first, so an unknown property name throws before anything is stored
        /// or subscribed. The source is then added, and with forceUpdate every binding of that
        /// source runs once, the new one included.
        /// </summary>
        public void Add<TSource>(TSource source, string sourcePropertyName, string targetPropertyName, Func<object, object> formatter, bool forceUpdate)
            where TSource : INotifyPropertyChanged
        {
            Binding binding = CreateBinding(typeof(TSource), sourcePropertyName, targetPropertyName, formatter);
            _instanceBindings.Add(Tuple.Create((object)source, binding));
            Add(source, forceUpdate);
        }

        public void Add<TSource>(string sourcePropertyName, string targetPropertyName)
            where TSource : INotifyPropertyChanged
        {
            Add<TSource>(sourcePropertyName, targetPropertyName, null);
        }

        /// <summary>
        /// Registers a type-wide binding only and subscribes nothing. It takes effect for sources
        /// of exactly TSource that are added with Add(source). Sources already added see it only on
        /// their next matching change or forced update.
        /// </summary>
        public void Add<TSource>(string sourcePropertyName, string targetPropertyName, Func<object, object> formatter)
            where TSource : INotifyPropertyChanged
        {
            Binding binding = CreateBinding(typeof(TSource), sourcePropertyName, targetPropertyName, formatter);
            _typeBindings.Add(Tuple.Create(typeof(TSource), binding));
        }

        /// <summary>
        /// Returns the descriptors for a type and fills the cache on first use. Dictionary is not
        /// safe for concurrent writes, so the lookup and the insert both stay inside the lock.
        /// </summary>
        private static PropertyDescriptorCollection GetProperties(Type type)
        {
            PropertyDescriptorCollection properties;
            lock (_propertiesCache)
            {
                if (!_propertiesCache.TryGetValue(type, out properties))
                {
                    properties = TypeDescriptor.GetProperties(type);
                    _propertiesCache.Add(type, properties);
                }
            }

            return properties;
        }

        private Binding CreateBinding(Type sourceType, string sourcePropertyName, string targetPropertyName, Func<object, object> formatter)
        {
            // Find with ignoreCase false matches names by case, so "name" will not find a property
            // called Name.
            PropertyDescriptor sourceProperty = GetProperties(sourceType).Find(sourcePropertyName, false);
            PropertyDescriptor targetProperty = _properties.Find(targetPropertyName, false);

            if (sourceProperty == null)
                throw new ArgumentException("Source property not found.", nameof(sourcePropertyName));
            if (targetProperty == null)
                throw new ArgumentException("Target property not found", nameof(targetPropertyName));

            return new Binding(sourceProperty, targetProperty, formatter);
        }

        /// <summary>
        /// Shared handler for every subscribed source, with instance bindings run before type
        /// bindings. A null or empty PropertyName equals no SourceProperty.Name, so such an event
        /// updates nothing.
        /// </summary>
        private void SourcePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            for (int i = 0; i < _instanceBindings.Count; i++)
            {
                Tuple<object, Binding> binding = _instanceBindings[i];
                if (binding.Item1 == sender && binding.Item2.SourceProperty.Name == args.PropertyName)
                    binding.Item2.Update(sender, _target);
            }

            Type sourceType = sender.GetType();
            for (int i = 0; i < _typeBindings.Count; i++)
            {
                Tuple<Type, Binding> binding = _typeBindings[i];
                if (binding.Item1 == sourceType && binding.Item2.SourceProperty.Name == args.PropertyName)
                    binding.Item2.Update(sender, _target);
            }
        }

        /// <summary>
        /// Forced push: runs every instance binding of this source and every type binding for its
        /// exact type, whichever property changed.
        /// </summary>
        private void SourceChanged(object source)
        {
            for (int i = 0; i < _instanceBindings.Count; i++)
            {
                Tuple<object, Binding> binding = _instanceBindings[i];
                if (binding.Item1 == source)
                    binding.Item2.Update(source, _target);
            }

            Type sourceType = source.GetType();
            for (int i = 0; i < _typeBindings.Count; i++)
            {
                Tuple<Type, Binding> binding = _typeBindings[i];
                if (binding.Item1 == sourceType)
                    binding.Item2.Update(source, _target);
            }
        }
    }
}
