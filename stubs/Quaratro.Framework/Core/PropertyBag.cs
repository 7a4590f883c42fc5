// Stand-in for the maker's framework (Quaratro.Framework), written from the calls that the Flash
// program makes: the base of its view models, settings and devices.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Quaratro.Framework.Core
{
    /// <summary>
    /// Property change notification plus one error text per property. A setter runs its work
    /// through SetProperty: an exception is kept under the property's name and thrown on, so a
    /// binding that validates on exceptions shows it and CheckErrors reports it later.
    /// </summary>
    public abstract class PropertyBag : INotifyPropertyChanged, ICloneable
    {
        private Dictionary<string, string> errors = new Dictionary<string, string>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The error text of each property that has one.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, string> Errors
        {
            get { return errors; }
        }

        /// <summary>
        /// Public properties with public getter and setter that XML keeps, in declaration order.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<PropertyInfo> XmlProperties
        {
            get
            {
                return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.GetGetMethod() != null && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                                && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
                    .OrderBy(p => p.MetadataToken);
            }
        }

        /// <summary>
        /// The XmlProperties that carry a GUI attribute, laid out by a generic configuration page.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<PropertyInfo> GuiProperties
        {
            get { return XmlProperties.Where(p => p.IsDefined(typeof(GuiAttributes.GuiAttribute), true)); }
        }

        protected void SetProperty(Action action, [CallerMemberName] string propertyName = null)
        {
            SetProperty(action, new[] { propertyName });
        }

        /// <summary>
        /// Runs the action for the first named property and then notifies all names. The old error
        /// of that property is cleared first, so the action may set a new one.
        /// </summary>
        protected void SetProperty(Action action, params string[] propertyNames)
        {
            var propertyName = propertyNames[0];
            errors.Remove(propertyName);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                errors[propertyName] = messageOf(ex);
                throw;
            }
            OnPropertyChanged(propertyNames);
        }

        private static string messageOf(Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
            {
                ex = ex.InnerException;
            }
            var quaratroException = ex as QuaratroException;
            return quaratroException != null ? quaratroException.MessageDecoded : ex.Message;
        }

        /// <summary>
        /// Sets the error text of a property; null clears it.
        /// </summary>
        public void SetError(string propertyName, string error)
        {
            if (error == null)
            {
                errors.Remove(propertyName);
            }
            else
            {
                errors[propertyName] = error;
            }
        }

        /// <summary>
        /// Throws a QuaratroException with all error texts, one per line, when there is any.
        /// </summary>
        public void CheckErrors()
        {
            if (errors.Count > 0)
            {
                throw new QuaratroException(string.Join("\n", errors.Values), true);
            }
        }

        protected void OnPropertyChanged(params string[] propertyNames)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                foreach (var name in propertyNames)
                {
                    handler(this, new PropertyChangedEventArgs(name));
                }
            }
        }

        /// <summary>
        /// The caption of a property; derived bags look it up in their resources.
        /// </summary>
        public virtual string GetCaption(string propertyName)
        {
            return propertyName;
        }

        /// <summary>
        /// A copy with errors of its own and no listeners. Each field that holds data able to copy
        /// itself (ICloneable) gets its own copy; other objects, such as collections of entities,
        /// stay shared.
        /// </summary>
        public object Clone()
        {
            var clone = (PropertyBag)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.errors = new Dictionary<string, string>(errors);
            for (var type = GetType(); type != typeof(PropertyBag); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(clone) as ICloneable;
                    if (value != null && !(value is string) && !field.FieldType.IsArray)
                    {
                        field.SetValue(clone, value.Clone());
                    }
                }
            }
            return clone;
        }
    }
}
