using System.ComponentModel;
using System;
using System.Linq.Expressions;

namespace Brimeto.GNSSDirect
{
    /// <summary>
    /// Base class for settings objects.
    /// </summary>
    public class SettingsBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Is Raised when property changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged ;

        /// <summary>
        /// Sets the property to the new value and raises the PropertyChanged event if the values are unequal.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="propertyName">The name of the setter function that called this method.</param>
        /// <remarks>
        /// If the new value is the same as the property no action will taken.
        /// </remarks>
        protected void SetProperty<T>(ref T property, T value, [System.Runtime.CompilerServices.CallerMemberName]string propertyName  = null)
        {  
             // object.Equals compares by value, boxing value types, so assigning an equal value,
             // or null over null, changes nothing and raises nothing.
             if (object.Equals(property, value))
             {
                return;
             }

             // The field is written before notifying, so handlers read the new value.
             T originalPropertyValue = property;
             property = value;

             OnPropertyChanged(originalPropertyValue, property);
             // propertyName comes from CallerMemberName. Called from the ElevationMask setter, for
             // example, the event carries "ElevationMask".
             RaisePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Sets the notifying property to the new value and raises the PropertyChanged event if the values are unequal.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="property">The property to set.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="propertyName">The name of the setter function that called this method.</param>
        /// <remarks>
        /// If the new value is the same as the property no action will taken.
        /// </remarks>
        protected void SetNotifyProperty<T>(ref T property, T value, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
            where T: INotifyPropertyChanged
        {  
            // A replacement that is equal by value is ignored: the old child instance stays
            // stored, and the new one gets no handler.
            if (object.Equals(property, value))
            {
                return;
            }

            T originalPropertyValue = property;

            // Unhook before swapping so the replaced child no longer bubbles its changes into this
            // object.
            if (property != null)
            {
                property.PropertyChanged -= RaisePropertyChanged;
            }

            property = value;

            if (property != null)
            {
                // Child events are forwarded unchanged, with the child as sender and the child's
                // own property name.
                property.PropertyChanged += RaisePropertyChanged;
            }

            OnPropertyChanged(originalPropertyValue, property);
            RaisePropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
 
        /// <summary>
        /// Raises the property changed event with the supplied args
        /// </summary>
        /// <param name="sender">The object that is sending the event</param>
        /// <param name="args">The PropertyChangedEventArgs</param>
        protected void RaisePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // With no subscribers, the event is dropped.
            if (PropertyChanged != null)
            {
                this.PropertyChanged(sender, args);
            }
        }

        /// <summary>
        /// Raises the property changed event with the supplied property
        /// </summary>
        /// <typeparam name="T">The type of property.</typeparam>
        /// <param name="property">The property that has changed.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            if (PropertyChanged != null)
            {
                var member = property.Body as MemberExpression;
                this.PropertyChanged(this, new PropertyChangedEventArgs(member != null ? member.Member.Name : typeof(T).Name) );
            }
        }

        /// <summary>
        /// Occurs after the properties value has changed.
        /// </summary>
        /// <param name="originalPropertyValue">The original property value.</param>
        /// <param name="changedPropertyValue">The changed property value.</param>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void OnPropertyChanged<T>(T originalPropertyValue, T changedPropertyValue, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null) 
        {
        }
    }
}
