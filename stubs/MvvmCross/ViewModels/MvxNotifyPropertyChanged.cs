// Small replacement for MvvmCross's MvxNotifyPropertyChanged (MvvmCross is not served by any
// registry), written from this program's calls: RaisePropertyChanged by expression and by name,
// RaiseAllPropertiesChanged, PropertyChanged.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged at once on the calling thread.
    /// </summary>
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the change of the property the expression reads, e.g. <c>() =&gt; Title</c>.
        /// </summary>
        public void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            Expression body = property.Body;
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
                body = unary.Operand;

            var member = body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must read a property, e.g. () => Name.", nameof(property));

            RaisePropertyChanged(member.Member.Name);
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// An empty property name tells bindings that every property may have changed.
        /// </summary>
        public void RaiseAllPropertiesChanged()
        {
            RaisePropertyChanged(string.Empty);
        }
    }
}
