// Stand-in for the phone's Silverlight UI: the elements, geometry and brushes the code builds (plain
// properties; nothing is laid out or drawn) and the one UI thread behind Deployment.Current.Dispatcher.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher { get { return Deployment.Current.Dispatcher; } }
    }

    /// <summary>A property an element can bind: the element's property of that name.</summary>
    public class DependencyProperty
    {
        public string Name { get; private set; }

        /// <summary>
        /// Register keeps only the name and ignores the type, the owner and the metadata. A
        /// PropertyChangedCallback given in the metadata therefore never runs here, unlike on the
        /// phone.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, object typeMetadata)
        {
            return new DependencyProperty { Name = name };
        }
    }

    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class UIElement : DependencyObject
    {
        public double Opacity { get; set; } = 1;

        /// <summary>
        /// Measure, Arrange and UpdateLayout do nothing here, whereas on the phone they size and
        /// place the element and its children.
        /// </summary>
        public void Measure(Size availableSize) { }

        public void Arrange(Rect finalRect) { }

        public void UpdateLayout() { }
    }

    public class FrameworkElement : UIElement
    {
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public FlowDirection FlowDirection { get; set; }
        public string Name { get; set; }

        private readonly Dictionary<DependencyProperty, Data.Binding> bindings = new Dictionary<DependencyProperty, Data.Binding>();
        private object dataContext;

        public event RoutedEventHandler Loaded;

        /// <summary>The element that holds this one; the data context is inherited from it.</summary>
        public FrameworkElement Parent { get; set; }

        public object DataContext
        {
            get { return dataContext ?? Parent?.DataContext; }
            set
            {
                dataContext = value;
                OnDataContextChanged();
            }
        }

        /// <summary>The elements this one holds.</summary>
        public virtual IEnumerable<FrameworkElement> LogicalChildren { get { return new FrameworkElement[0]; } }

        /// <summary>Binds the property to the path of the data context, now and whenever the data context changes.</summary>
        public void SetBinding(DependencyProperty property, Data.Binding binding)
        {
            // This stub applies a binding only at this point and when the data context changes.
            // Unlike Silverlight, a source that raises PropertyChanged does not update the
            // element.
            bindings[property] = binding;
            ApplyBinding(property, binding);
        }

        /// <summary>What the phone's layout does when the element enters the visual tree.</summary>
        public void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
            foreach (var child in LogicalChildren)
            {
                child.RaiseLoaded();
            }
        }

        protected virtual void OnDataContextChanged()
        {
            foreach (var binding in bindings)
            {
                ApplyBinding(binding.Key, binding.Value);
            }

            foreach (var child in LogicalChildren)
            {
                child.OnDataContextChanged();
            }
        }

        /// <summary>A two-way binding hands the property's new value back to its path.</summary>
        protected void UpdateSource(DependencyProperty property)
        {
            Data.Binding binding;
            var source = DataContext;
            if (source != null && bindings.TryGetValue(property, out binding) && binding.Mode == Data.BindingMode.TwoWay)
            {
                source.GetType().GetProperty(binding.Path.Path).SetValue(source, GetType().GetProperty(property.Name).GetValue(this));
            }
        }

        private void ApplyBinding(DependencyProperty property, Data.Binding binding)
        {
            var source = DataContext;
            var value = source?.GetType().GetProperty(binding.Path.Path)?.GetValue(source);
            GetType().GetProperty(property.Name).SetValue(this, value);
        }
    }

    public struct Size
    {
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) : this()
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum FlowDirection { LeftToRight, RightToLeft }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public enum TextWrapping { NoWrap, Wrap }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Threading
{
    /// <summary>One UI thread: BeginInvoke queues onto it, CheckAccess is true only on it.</summary>
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        public Dispatcher()
        {
            // Here the UI thread is a background thread that this constructor starts. On the
            // phone, the dispatcher belongs to the app's own UI thread.
            thread = new Thread(Run) { IsBackground = true, Name = "UI thread" };
            thread.Start();
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        /// <summary>
        /// BeginInvoke returns nothing here, while on the phone it returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        private void Run()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // An exception from a queued action is only written to standard error, and the
                    // thread goes on. On the phone it is raised as Application.UnhandledException.
                    Console.Error.WriteLine("Unhandled exception on the UI thread: " + e);
                }
            }
        }
    }

    public class DispatcherTimer
    {
    }
}

namespace System.Windows.Data
{
    public enum BindingMode { OneWay, TwoWay }

    public class Binding
    {
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new ElementCollection<UIElement>(this);
        }

        public ElementCollection<UIElement> Children { get; private set; }
        public Brush Background { get; set; }

        public override IEnumerable<FrameworkElement> LogicalChildren { get { return System.Linq.Enumerable.OfType<FrameworkElement>(Children); } }
    }

    /// <summary>A list of elements whose parent is their holder.</summary>
    public class ElementCollection<T> : System.Collections.ObjectModel.Collection<T>
    {
        private readonly FrameworkElement owner;

        public ElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            var element = item as FrameworkElement;
            if (element != null)
            {
                element.Parent = owner;
            }
        }
    }

    public class Grid : Panel
    {
    }

    public class UserControl : FrameworkElement
    {
        private UIElement content;

        public UIElement Content
        {
            get { return content; }
            set
            {
                content = value;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.Parent = this;
                }
            }
        }

        public override IEnumerable<FrameworkElement> LogicalChildren { get { return System.Linq.Enumerable.OfType<FrameworkElement>(new[] { Content }); } }
    }

    public class Button : FrameworkElement
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(Input.ICommand), typeof(Button), null);

        public object Content { get; set; }
        public Input.ICommand Command { get; set; }

        public event EventHandler<Input.GestureEventArgs> Tap;

        /// <summary>What a tap on the phone does: the Tap handlers, then the command.</summary>
        public void PerformTap()
        {
            Tap?.Invoke(this, new Input.GestureEventArgs());
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }
    }

    public class CheckBox : FrameworkElement
    {
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CheckBox), null);

        private bool? isChecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                UpdateSource(IsCheckedProperty);
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(System.Collections.IList removedItems, System.Collections.IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public System.Collections.IList RemovedItems { get; private set; }
        public System.Collections.IList AddedItems { get; private set; }
    }

    public class StackPanel : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
        public Brush Background { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public Brush Foreground { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }
    }

    public static class Colors
    {
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName)
        {
            Source = familyName;
        }

        public string Source { get; private set; }
    }

    public class Transform
    {
    }
}
