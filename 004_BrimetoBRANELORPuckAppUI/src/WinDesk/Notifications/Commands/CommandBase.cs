namespace Brimeto.BRANELOR.PuckApp.UI.WinDesk.Notifications.Commands
{
  using System;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Markup;
  using System.Windows.Media;

  /// <summary>
  /// CommandBase. Note the Execute method must be overridden when inheriting from this class.
  /// </summary>
  /// <typeparam name="T">
  /// command to execute
  /// </typeparam>
  public abstract class CommandBase<T> : MarkupExtension, ICommand where T : class, ICommand, new()
  {
    /// <summary>
    /// One instance per closed generic type T, shared by every XAML use through ProvideValue.
    /// </summary>
    private static T singleton;

    /// <summary>Executes the command; every derived class must implement it.</summary>
    /// <param name="parameter">Execute parameter</param>
    public abstract void Execute(object parameter);

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      // Lazy creation is not thread-safe; concurrent first calls may create more than one
      // instance.
      if (singleton == null)
      {
        singleton = new T();
      }

      return singleton;
    }

    #region Events

    public event EventHandler CanExecuteChanged
    {
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    #endregion

    public virtual bool CanExecute(object parameter)
    {
      // Returns false in the designer so commands do not run there.
      return !IsDesignMode;
    }

    #region Propriétés

    /// <summary>in design mode or not</summary>
    public static bool IsDesignMode
    {
      // Reads the default of the design-mode property registered on FrameworkElement, which
      // differs between the designer and a running application.
      get { return (bool)System.ComponentModel.DependencyPropertyDescriptor.FromProperty(System.ComponentModel.DesignerProperties.IsInDesignModeProperty, typeof(FrameworkElement)).Metadata.DefaultValue; }
    }

    #endregion

    /// <summary>
    /// Walks up recursively and returns null when no ancestor of type IT exists.
    /// </summary>
    public static IT TryFindParent<IT>(DependencyObject child) where IT : DependencyObject
    {
      DependencyObject parent = GetParentObject(child);
      if (parent == null) return null;
      var parentT = parent as IT;
      return parentT ?? TryFindParent<IT>(parent);
    }

    public static DependencyObject GetParentObject(DependencyObject child)
    {
      if (child == null) return null;
      ContentElement contentElement = child as ContentElement;
      if (contentElement != null)
      {
        // Content elements are not in the visual tree, so the content parent, and then the logical
        // parent, is used.
        DependencyObject parent = ContentOperations.GetParent(contentElement);
        if (parent != null) return parent;
        FrameworkContentElement fce = contentElement as FrameworkContentElement;
        return fce?.Parent;
      }

      // if it's not a ContentElement, rely on VisualTreeHelper
      return VisualTreeHelper.GetParent(child);
    }
  }
}
