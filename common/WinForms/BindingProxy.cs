/*
 * Puts a proxy between WinForms binding and a DependencyObject model. Every property read or write
 * on the proxy goes through to the wrapped Target. Of keeps one proxy per model in a
 * ConditionalWeakTable, which matches keys by reference identity, so the same model always yields
 * the same proxy, and the proxy lives only as long as the model. If the model implements
 * INotifyPropertyChanged, its PropertyChanged events are passed to the matching ForwardDescriptor,
 * which raises ValueChanged for the proxy so bound controls refresh.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace IS.DaldeNia.UI.Common.WinForms
{
    /// <summary>
    /// Посредник привязки WinForms к модели представления: модели — DependencyObject, а под Mono его
    /// GetHashCode не реализован, и привязка напрямую к модели падает. Свойства читаются и пишутся в модель.
    /// </summary>
    public sealed class BindingProxy : CustomTypeDescriptor
    {
        /// <summary>
        /// Keys are held weakly and compared by reference, so lookups never call the model's
        /// GetHashCode.
        /// </summary>
        private static readonly ConditionalWeakTable<object, BindingProxy> _proxies = new ConditionalWeakTable<object, BindingProxy>();
        private readonly PropertyDescriptorCollection _properties;

        private BindingProxy(object target)
        {
            Target = target;
            // Built once per proxy from the model's runtime type. Each descriptor is wrapped so
            // that component calls are redirected to Target.
            _properties = new PropertyDescriptorCollection(TypeDescriptor.GetProperties(target.GetType()).Cast<PropertyDescriptor>()
                .Select(x => (PropertyDescriptor)new ForwardDescriptor(x)).ToArray());
            if (target is INotifyPropertyChanged notifying)
            {
                // Names are matched case-sensitively. An event for a property that is not in the
                // collection is ignored.
                notifying.PropertyChanged += (s, e) => (_properties.Find(e.PropertyName ?? string.Empty, false) as ForwardDescriptor)?.Changed(this);
            }
        }

        /// <summary>Модель, к которой идёт привязка.</summary>
        public object Target { get; }

        /// <summary>Источник привязки для объекта: для DependencyObject — его посредник, иначе сам объект.</summary>
        public static object Of(object source)
        {
            // Sources that are not DependencyObjects are bound directly. GetValue creates the
            // proxy on the first request for a model and returns the stored one after that.
            return source is DependencyObject ? _proxies.GetValue(source, x => new BindingProxy(x)) : source;
        }

        public override PropertyDescriptorCollection GetProperties() => _properties;

        /// <summary>
        /// The attribute filter is ignored, and the full collection is returned.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes) => _properties;

        private sealed class ForwardDescriptor : PropertyDescriptor
        {
            private readonly PropertyDescriptor _inner;

            /// <summary>
            /// base(inner) copies the name and attributes, so bindings find properties under the
            /// model's own names.
            /// </summary>
            public ForwardDescriptor(PropertyDescriptor inner) : base(inner)
            {
                _inner = inner;
            }

            /// <summary>
            /// The proxy is reported as the owner, because binding passes the proxy as the
            /// component.
            /// </summary>
            public override Type ComponentType => typeof(BindingProxy);

            public override bool IsReadOnly => _inner.IsReadOnly;

            public override Type PropertyType => _inner.PropertyType;

            /// <summary>
            /// Raises ValueChanged for handlers registered against this proxy.
            /// </summary>
            public void Changed(BindingProxy proxy) => OnValueChanged(proxy, EventArgs.Empty);

            public override bool CanResetValue(object component) => false;

            /// <summary>
            /// The component must be a BindingProxy; the cast throws for anything else.
            /// </summary>
            public override object GetValue(object component) => _inner.GetValue(((BindingProxy)component).Target);

            public override void ResetValue(object component)
            {
            }

            public override void SetValue(object component, object value) => _inner.SetValue(((BindingProxy)component).Target, value);

            /// <summary>
            /// Values are never reset or serialized; ResetValue does nothing.
            /// </summary>
            public override bool ShouldSerializeValue(object component) => false;
        }
    }
}
