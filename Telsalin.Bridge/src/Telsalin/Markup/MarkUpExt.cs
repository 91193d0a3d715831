/*
 * Provides XAML markup extensions that obtain values from an interpreter workspace through
 * Module1.SyncDoDataBind. MarkupBase keeps a static host interface pointer and a per-instance one.
 * InitSTelsalin copies the host pointer, or loads a data library when a workspace name is given.
 * Collection returns the bound proxy directly. Variable wraps the proxy in a two-way Binding on
 * Name, and Function requests a proxy of an event's handler type.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;

namespace Telsalin.Markup
{
    public class MarkupBase : MarkupExtension
    {
        /// <summary>
        /// Static, so every extension instance shares it. Whatever value it holds when ProvideValue
        /// runs becomes the instance pointer.
        /// </summary>
        unsafe private static sTelsalinInterfaces* _host_sdyalog;
        unsafe internal sTelsalinInterfaces* _sdyalog;

        unsafe static internal sTelsalinInterfaces* host_sdyalog { get => _host_sdyalog; set => _host_sdyalog = value; }

        unsafe internal void InitSTelsalin()
        {
            _sdyalog = host_sdyalog;
        }

        /// <summary>
        /// For an empty or null workspace, this behaves like the parameterless overload. Otherwise
        /// the pointer returned by LoadDataLibrary for that workspace and name is used instead of
        /// the host pointer.
        /// </summary>
        unsafe internal void InitSTelsalin(string ws, string data)
        {
            if (string.IsNullOrEmpty(ws))
            {
                _sdyalog = host_sdyalog;
            }
            else
            {
                _sdyalog = Module1.LoadDataLibrary(ws, data);
            }
        }

        /// <summary>
        /// The base class supplies no value. Subclasses override this method.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return null;
        }
    }

    public class Collection : MarkupBase
    {
        private string _Name;
        private string _Workspace;
        public string Name { get => _Name; set => _Name = value; }
        public string Workspace { get => _Workspace; set => _Workspace = value; }

        unsafe public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object prox = null;

            InitSTelsalin(_Workspace, _Name);

            int rc = 0;
            int refok = 0;
            // Code 12 asks for a bound object for _Name. refok and rc are filled by reference but
            // not inspected, so only prox determines the result.
            Module1.SyncDoDataBind(_sdyalog, 12, ref refok, ref rc,
                _Name, 0, 0, null, ref prox);
            return prox;
        }
    }

    public class Variable : MarkupBase
    {
        private string _Name;
        private string _Workspace;
        public string Name { get => _Name; set => _Name = value; }
        public string Workspace { get => _Workspace; set => _Workspace = value; }

        unsafe public override object ProvideValue(IServiceProvider serviceProvider)
        {
            object prox = null;
            object t = null;
            InitSTelsalin(_Workspace, _Name);

            int rc = 0;
            int refok = 0;
            Module1.SyncDoDataBind(_sdyalog, 12, ref refok, ref rc,
                _Name, 0, 0, null, ref prox);

            // Without a target service, no binding is made and the method returns null even when a
            // proxy was obtained.
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (service != null)
            {
                // The binding path is _Name itself, read on the proxy object, and TwoWay mode lets
                // changes on the target flow back to the proxy.
                Binding path = new Binding(_Name);
                path.Source = prox;
                path.Mode = BindingMode.TwoWay;
                // These direct casts throw InvalidCastException when the target is not a
                // DependencyObject or the property is not a DependencyProperty.
                DependencyProperty targetProperty = (DependencyProperty)service.TargetProperty;
                BindingOperations.SetBinding((DependencyObject)service.TargetObject, targetProperty, path);
                t = path.ProvideValue(serviceProvider);
            }

            return t;
        }
    }

    unsafe public class Function : MarkupBase
    {
        private string _Name;
        public string Name { get => _Name; set => _Name = value; }

        unsafe public override object ProvideValue(IServiceProvider serviceProvider)
        {
            Type type = null;
            InitSTelsalin();
            IProvideValueTarget service = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            if (service != null)
            {
                // Only an event target yields an EventInfo. Property targets leave type null,
                // which leads to the exception below.
                System.Reflection.EventInfo target = service.TargetProperty as System.Reflection.EventInfo;
                if (target != null)
                {
                    type = target.EventHandlerType;
                }

            }
            if (null == type)
            {
                throw new MarkupException("A function cannot be assigned to this member");
            }

            object prox = null;
            int rc = 0;
            int refok = 0;
            // Code 13 with the event handler type asks for a proxy that can be assigned to that
            // event.
            Module1.SyncDoDataBind(_sdyalog, 13, ref refok, ref rc,
                _Name, 0, 0, type, ref prox);
            return prox;
        }
    }
}
