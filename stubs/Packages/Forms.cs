// Stand-in for Xamarin.Forms (not served here): the element tree, bindings, pages, navigation, Application,
// DependencyService and Device, with the members that the app calls. Nothing is measured or drawn: values
// that only affect looks or layout are kept as plain stored values.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentPropertyAttribute : Attribute
    {
        public string Name { get; }
        public ContentPropertyAttribute(string strName) { Name = strName; }
    }

    public class BindableProperty
    {
        public string PropertyName { get; }
        public BindableProperty(string strPropertyName) { PropertyName = strPropertyName; }
    }

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class BindingBase
    {
    }

    /// <summary>
    /// There is no Mode property. Whether a binding writes back is fixed by the target property
    /// here: Entry.Text and Picker.SelectedItem pass true to Set. In Xamarin.Forms each binding can
    /// choose its mode, and Picker.SelectedIndex is two-way by default.
    /// </summary>
    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string strPath) { Path = strPath; }
        public string Path { get; set; }
        public IValueConverter Converter { get; set; }

        bool IsSelf => string.IsNullOrEmpty(Path) || Path == ".";

        internal bool Watches(string strProperty) => string.IsNullOrEmpty(strProperty) || strProperty == Path;

        /// <summary>
        /// Path is read as one property name. A dotted path such as A.B finds no property and gives
        /// null here, where Xamarin.Forms walks each part of the path. The converter always gets a
        /// null parameter, because there is no ConverterParameter.
        /// </summary>
        public object GetValue(object objSource, Type typTarget = null)
        {
            object objValue = IsSelf || objSource == null ? objSource : objSource.GetType().GetProperty(Path)?.GetValue(objSource);
            return Converter == null ? objValue : Converter.Convert(objValue, typTarget, null, CultureInfo.CurrentCulture);
        }

        internal void SetSourceValue(object objSource, object objValue)
        {
            var piSource = IsSelf ? null : objSource.GetType().GetProperty(Path);
            if (piSource == null || !piSource.CanWrite)
            {
                return;
            }
            if (Converter != null)
            {
                objValue = Converter.ConvertBack(objValue, piSource.PropertyType, null, CultureInfo.CurrentCulture);
            }
            piSource.SetValue(objSource, BindableObject.ChangeType(objValue, piSource.PropertyType));
        }
    }

    public class BindableObject : INotifyPropertyChanged
    {
        readonly ConcurrentDictionary<string, object> m_dicValues = new ConcurrentDictionary<string, object>();
        readonly ConcurrentDictionary<string, Binding> m_dicBindings = new ConcurrentDictionary<string, Binding>();
        INotifyPropertyChanged m_objSource;
        object m_objBindingContext;

        public event PropertyChangedEventHandler PropertyChanged;

        internal bool HasOwnContext { get; private set; }

        public object BindingContext
        {
            get => HasOwnContext ? m_objBindingContext : InheritedContext;
            set
            {
                m_objBindingContext = value;
                HasOwnContext = true;
                OnBindingContextChanged();
            }
        }

        internal virtual object InheritedContext => null;

        internal virtual void OnBindingContextChanged()
        {
            if (m_objSource != null)
            {
                m_objSource.PropertyChanged -= OnSourcePropertyChanged;
            }
            m_objSource = m_dicBindings.IsEmpty ? null : BindingContext as INotifyPropertyChanged;
            if (m_objSource != null)
            {
                m_objSource.PropertyChanged += OnSourcePropertyChanged;
            }
            foreach (var kvBinding in m_dicBindings)
            {
                ApplyBinding(kvBinding.Key, kvBinding.Value);
            }
        }

        void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var kvBinding in m_dicBindings.Where(b => b.Value.Watches(e.PropertyName)))
            {
                ApplyBinding(kvBinding.Key, kvBinding.Value);
            }
        }

        void ApplyBinding(string strProperty, Binding objBinding)
        {
            object objContext = BindingContext;
            if (objContext != null)
            {
                var piTarget = GetType().GetProperty(strProperty);
                piTarget.SetValue(this, ChangeType(objBinding.GetValue(objContext, piTarget.PropertyType), piTarget.PropertyType));
            }
        }

        internal static object ChangeType(object objValue, Type typTarget)
        {
            Type typPlain = Nullable.GetUnderlyingType(typTarget) ?? typTarget;
            if (objValue == null)
            {
                return typTarget.IsValueType && typPlain == typTarget ? Activator.CreateInstance(typTarget) : null;
            }
            if (typPlain.IsInstanceOfType(objValue))
            {
                return objValue;
            }
            if (typPlain == typeof(string))
            {
                return System.Convert.ToString(objValue, CultureInfo.InvariantCulture);
            }
            return System.Convert.ChangeType(objValue, typPlain, CultureInfo.InvariantCulture);
        }

        public void SetBinding(BindableProperty bpProperty, string strPath)
        {
            SetBinding(bpProperty.PropertyName, new Binding(strPath));
        }

        public void SetBinding(string strProperty, Binding objBinding)
        {
            m_dicBindings[strProperty] = objBinding;
            OnBindingContextChanged();
        }

        public object GetValue(BindableProperty bpProperty) => m_dicValues.TryGetValue(bpProperty.PropertyName, out var objValue) ? objValue : null;

        public void SetValue(BindableProperty bpProperty, object objValue)
        {
            Set(objValue, false, bpProperty.PropertyName);
        }

        protected T Get<T>(T objDefault = default, [CallerMemberName] string strName = null)
        {
            return m_dicValues.TryGetValue(strName, out var objValue) ? (T)objValue : objDefault;
        }

        // Stores a value and tells the bindings; a two-way binding writes it back to its source.
        protected bool Set(object objValue, bool blnTwoWay = false, [CallerMemberName] string strName = null)
        {
            if (m_dicValues.TryGetValue(strName, out var objOld) && Equals(objOld, objValue))
            {
                return false;
            }
            m_dicValues[strName] = objValue;
            Application.Touch();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strName));
            if (blnTwoWay && BindingContext != null && m_dicBindings.TryGetValue(strName, out var objBinding))
            {
                objBinding.SetSourceValue(BindingContext, objValue);
            }
            return true;
        }
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class Element : BindableObject
    {
        Element m_elParent;
        readonly List<Element> m_lstChildren = new List<Element>();

        public string StyleId { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        public Element Parent
        {
            get => m_elParent;
            set
            {
                m_elParent = value;
                OnBindingContextChanged();
            }
        }

        public IReadOnlyList<Element> LogicalChildren
        {
            get { lock (m_lstChildren) { return m_lstChildren.ToList(); } }
        }

        internal override object InheritedContext => Parent?.BindingContext;

        internal override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var elChild in LogicalChildren.Where(c => !c.HasOwnContext))
            {
                elChild.OnBindingContextChanged();
            }
        }

        internal void ReplaceChild(Element elOld, Element elNew)
        {
            lock (m_lstChildren)
            {
                if (elOld != null)
                {
                    m_lstChildren.Remove(elOld);
                }
                if (elNew != null)
                {
                    m_lstChildren.Add(elNew);
                }
            }
            if (elNew != null)
            {
                elNew.Parent = this;
            }
        }
    }

    // A child collection that makes its owner the parent of what it holds.
    public class ElementList<T> : Collection<T> where T : Element
    {
        readonly Element m_elOwner;
        public ElementList(Element elOwner) { m_elOwner = elOwner; }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            m_elOwner.ReplaceChild(null, item);
        }

        public void Add(T item, int intLeft, int intTop)
        {
            item.SetValue(new BindableProperty("Grid.Column"), intLeft);
            item.SetValue(new BindableProperty("Grid.Row"), intTop);
            Add(item);
        }
    }

    public struct Color
    {
        public string Value { get; }
        public Color(string strValue) { Value = strValue; }
        public static Color White => new Color("White");
        public static Color Parse(string strValue) => new Color(strValue);
    }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double dblUniform) : this(dblUniform, dblUniform, dblUniform, dblUniform) { }
        public Thickness(double dblLeft, double dblTop, double dblRight, double dblBottom)
        {
            Left = dblLeft;
            Top = dblTop;
            Right = dblRight;
            Bottom = dblBottom;
        }
        /// <summary>
        /// Two values such as "10,20" give a uniform Thickness(10) here, because only the first
        /// part is used. Xamarin.Forms reads two values as horizontal and vertical.
        /// </summary>
        public static Thickness Parse(string strValue)
        {
            var adblParts = strValue.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return adblParts.Length == 4 ? new Thickness(adblParts[0], adblParts[1], adblParts[2], adblParts[3]) : new Thickness(adblParts[0]);
        }
    }

    public struct LayoutOptions
    {
        public string Name { get; }
        LayoutOptions(string strName) { Name = strName; }
        public static LayoutOptions Start => new LayoutOptions("Start");
        public static LayoutOptions End => new LayoutOptions("End");
        public static LayoutOptions CenterAndExpand => new LayoutOptions("CenterAndExpand");
        public static LayoutOptions FillAndExpand => new LayoutOptions("FillAndExpand");
        public static LayoutOptions Parse(string strName) => new LayoutOptions(strName);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    public struct GridLength
    {
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public GridLength(double dblValue, GridUnitType gutType = GridUnitType.Absolute)
        {
            Value = dblValue;
            GridUnitType = gutType;
        }
        public static GridLength Star => new GridLength(1, GridUnitType.Star);
        public static GridLength Auto => new GridLength(1, GridUnitType.Auto);
        public static GridLength Parse(string strValue)
        {
            if (strValue == "Auto")
            {
                return Auto;
            }
            return strValue.EndsWith("*")
                ? new GridLength(strValue == "*" ? 1 : double.Parse(strValue.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                : new GridLength(double.Parse(strValue, CultureInfo.InvariantCulture));
        }
    }

    public class FontSizeConverter
    {
        /// <summary>
        /// The named sizes are fixed numbers here, for example Medium gives 17. In Xamarin.Forms
        /// they depend on the platform and on the element.
        /// </summary>
        public object ConvertFromInvariantString(string strValue)
        {
            switch (strValue)
            {
                case "Micro": return 10.0;
                case "Small": return 14.0;
                case "Medium": return 17.0;
                case "Large": return 22.0;
                default: return double.Parse(strValue, CultureInfo.InvariantCulture);
            }
        }
    }

    public class RowDefinition
    {
        public GridLength Height { get; set; }
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    // Kept as the values that the XAML gives; no layout is done.
    public class ConstraintExpression
    {
        public string Type { get; set; }
        public string Property { get; set; }
        public double Factor { get; set; }
    }

    public class Setter
    {
        public string Property { get; set; }
        public string Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Type TargetType { get; set; }
        public List<Setter> Setters { get; } = new List<Setter>();
    }

    /// <summary>
    /// CanExecute is always true and CanExecuteChanged keeps no handlers. Xamarin.Forms' Command
    /// can also take a canExecute function and an Action of object, and raises CanExecuteChanged on
    /// ChangeCanExecute.
    /// </summary>
    public class Command : ICommand
    {
        readonly Action m_actExecute;
        public Command(Action actExecute) { m_actExecute = actExecute; }
        public event EventHandler CanExecuteChanged { add { } remove { } }
        public bool CanExecute(object parameter) => true;
        public void Execute(object parameter) => m_actExecute();
    }

    public class VisualElement : Element
    {
        Style m_objStyle;

        public bool IsVisible { get => Get(true); set => Set(value); }
        public bool IsEnabled { get => Get(true); set => Set(value); }
        public double Opacity { get; set; } = 1;
        public Color BackgroundColor { get; set; }
        public double HeightRequest { get; set; } = -1;
        public double MinimumHeightRequest { get; set; } = -1;

        public Style Style
        {
            get => m_objStyle;
            set
            {
                m_objStyle = value;
                foreach (var objSetter in value.Setters)
                {
                    Xaml.XamlLoader.SetProperty(this, objSetter.Property, objSetter.Value);
                }
            }
        }
    }

    public class View : VisualElement
    {
        public LayoutOptions VerticalOptions { get; set; }
        public LayoutOptions HorizontalOptions { get; set; }
        public Thickness Margin { get; set; }
    }

    [ContentProperty("Children")]
    public class Layout : View
    {
        public Layout() { Children = new ElementList<View>(this); }
        public ElementList<View> Children { get; }
        public Thickness Padding { get; set; }
    }

    public class StackLayout : Layout
    {
        public string Orientation { get; set; }
        public double Spacing { get; set; }
    }

    public class Grid : Layout
    {
        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();
        public double RowSpacing { get; set; }
        public double ColumnSpacing { get; set; }
    }

    public class RelativeLayout : Layout
    {
    }

    [ContentProperty("Content")]
    public class ContentView : View
    {
        View m_vwContent;
        public View Content { get => m_vwContent; set { ReplaceChild(m_vwContent, value); m_vwContent = value; } }
    }

    public class ScrollView : ContentView
    {
    }

    public class Label : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public double FontSize { get; set; }
        public string Font { get; set; }
        public string FontAttributes { get; set; }
        public Color TextColor { get; set; }
        public string VerticalTextAlignment { get; set; }
        public string HorizontalTextAlignment { get; set; }
    }

    public class Image : View
    {
        public string Source { get; set; }
        public string Aspect { get; set; }
    }

    public class Entry : View
    {
        public string Text { get => Get<string>(); set => Set(value, true); }
        public event EventHandler Completed;
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class Button : View
    {
        public string Text { get => Get<string>(); set => Set(value); }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
        public double FontSize { get; set; }
        public event EventHandler Clicked;

        public void SendClicked()
        {
            Clicked?.Invoke(this, EventArgs.Empty);
            Command?.Execute(null);
        }
    }

    public class ProgressBar : View
    {
        /// <summary>
        /// Progress is not clamped here: 1.5 is stored as it is, and the host prints it as 150%.
        /// Xamarin.Forms coerces Progress into the range 0 to 1.
        /// </summary>
        public double Progress { get => Get<double>(); set => Set(value); }
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get => Get<bool>(); set => Set(value); }
    }

    public class Picker : View
    {
        public BindingBase ItemDisplayBinding { get; set; }
        public double FontSize { get; set; }
        public event EventHandler SelectedIndexChanged;

        public IList ItemsSource
        {
            get => Get<IList>();
            set
            {
                if (Set(value))
                {
                    if (SelectedIndex >= Items.Count)
                    {
                        SelectedIndex = -1;
                    }
                    SelectedItem = SelectedIndex < 0 ? null : value[SelectedIndex];
                }
            }
        }

        /// <summary>
        /// Each read builds a new list from ItemsSource, so adding to it changes nothing, and it is
        /// empty when ItemsSource is null. In Xamarin.Forms, Items is a live collection that can
        /// hold its own strings when no ItemsSource is set.
        /// </summary>
        public IList<string> Items => ItemsSource?.Cast<object>()
            .Select(o => Convert.ToString((ItemDisplayBinding as Binding)?.GetValue(o) ?? o, CultureInfo.CurrentCulture)).ToList() ?? new List<string>();

        public object SelectedItem
        {
            get => Get<object>();
            set
            {
                if (Set(value, true))
                {
                    SelectedIndex = ItemsSource?.IndexOf(value) ?? -1;
                }
            }
        }

        /// <summary>
        /// An index past the end is not clamped here: ItemsSource[value] is read as given.
        /// Xamarin.Forms coerces SelectedIndex into the range from -1 to the last item.
        /// </summary>
        public int SelectedIndex
        {
            get => Get(-1);
            set
            {
                if (Set(value))
                {
                    SelectedItem = value < 0 ? null : ItemsSource[value];
                    SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class Cell : Element
    {
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View m_vwView;
        public View View { get => m_vwView; set { ReplaceChild(m_vwView, value); m_vwView = value; } }
    }

    [ContentProperty("Cells")]
    public class TableSection : Element
    {
        public TableSection() { Cells = new ElementList<Cell>(this); }
        public string Title { get; set; }
        public ElementList<Cell> Cells { get; }
    }

    [ContentProperty("Sections")]
    public class TableRoot : Element
    {
        public TableRoot() { Sections = new ElementList<TableSection>(this); }
        public ElementList<TableSection> Sections { get; }
    }

    [ContentProperty("Root")]
    public class TableView : View
    {
        TableRoot m_trRoot;
        public TableRoot Root { get => m_trRoot; set { ReplaceChild(m_trRoot, value); m_trRoot = value; } }
        public string Intent { get; set; }
        public bool HasUnevenRows { get; set; }
        public int RowHeight { get; set; }
    }

    public class MenuItem : Element
    {
        public static readonly BindableProperty CommandProperty = new BindableProperty("Command");
        public string Text { get; set; }
        public ICommand Command { get => Get<ICommand>(); set => Set(value); }
    }

    public enum ToolbarItemOrder
    {
        Default,
        Primary,
        Secondary
    }

    public class ToolbarItem : MenuItem
    {
        public string Icon { get; set; }
        public ToolbarItemOrder Order { get; set; }
    }

    public class Page : VisualElement
    {
        public Page() { ToolbarItems = new ElementList<ToolbarItem>(this); }

        public string Title { get => Get<string>(); set => Set(value); }
        public ElementList<ToolbarItem> ToolbarItems { get; }
        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        // The navigation page that shows this page.
        public NavigationPage Navigation => this as NavigationPage ?? Parent as NavigationPage;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public virtual void SendAppearing()
        {
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
        }

        public virtual void SendDisappearing()
        {
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        public Task DisplayAlert(string strTitle, string strMessage, string strCancel)
        {
            return Application.ShowAlert(strTitle, strMessage, null, strCancel);
        }

        public Task<bool> DisplayAlert(string strTitle, string strMessage, string strAccept, string strCancel)
        {
            return Application.ShowAlert(strTitle, strMessage, strAccept, strCancel);
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View m_vwContent;
        public View Content { get => m_vwContent; set { ReplaceChild(m_vwContent, value); m_vwContent = value; } }
    }

    public class NavigationPage : Page
    {
        static readonly BindableProperty HasBackButtonProperty = new BindableProperty("NavigationPage.HasBackButton");
        static readonly BindableProperty HasNavigationBarProperty = new BindableProperty("NavigationPage.HasNavigationBar");
        static readonly BindableProperty TitleViewProperty = new BindableProperty("NavigationPage.TitleView");
        readonly List<Page> m_lstStack = new List<Page>();

        public NavigationPage(Page pgRoot)
        {
            m_lstStack.Add(pgRoot);
            ReplaceChild(null, pgRoot);
        }

        public IReadOnlyList<Page> NavigationStack => m_lstStack.ToList();
        public Page CurrentPage => m_lstStack.Last();

        public static void SetHasBackButton(Page pgPage, bool blnValue) => pgPage.SetValue(HasBackButtonProperty, blnValue);
        public static bool GetHasBackButton(Page pgPage) => (bool)(pgPage.GetValue(HasBackButtonProperty) ?? true);
        public static void SetHasNavigationBar(Page pgPage, bool blnValue) => pgPage.SetValue(HasNavigationBarProperty, blnValue);
        public static void SetTitleView(Page pgPage, View vwTitle) => pgPage.SetValue(TitleViewProperty, vwTitle);
        public static View GetTitleView(Page pgPage) => (View)pgPage.GetValue(TitleViewProperty);

        public override void SendAppearing() => CurrentPage.SendAppearing();
        public override void SendDisappearing() => CurrentPage.SendDisappearing();

        public Task PushAsync(Page pgPage)
        {
            Page pgOld = CurrentPage;
            m_lstStack.Add(pgPage);
            ReplaceChild(null, pgPage);
            Application.Touch();
            pgOld.SendDisappearing();
            pgPage.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync()
        {
            Page pgOld = CurrentPage;
            m_lstStack.Remove(pgOld);
            ReplaceChild(pgOld, null);
            Application.Touch();
            pgOld.SendDisappearing();
            CurrentPage.SendAppearing();
            return Task.FromResult(pgOld);
        }
    }

    public class Application : Element
    {
        static long ms_lngLastChange = Environment.TickCount64;
        Page m_pgMainPage;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        // Plays the user for DisplayAlert: the host sets it, a test may set its own.
        public static Func<string, string, string, string, Task<bool>> AlertHandler { get; set; }

        // When anything in the app last changed, so that a host can tell when it has settled.
        public static long LastChange => Interlocked.Read(ref ms_lngLastChange);

        public Page MainPage { get => m_pgMainPage; set { ReplaceChild(m_pgMainPage, value); m_pgMainPage = value; } }

        protected virtual void OnStart() { }
        public void SendStart() => OnStart();

        public static void Touch() => Interlocked.Exchange(ref ms_lngLastChange, Environment.TickCount64);

        internal static async Task<bool> ShowAlert(string strTitle, string strMessage, string strAccept, string strCancel)
        {
            Touch();
            bool blnAnswer = await AlertHandler(strTitle, strMessage, strAccept, strCancel);
            Touch();
            return blnAnswer;
        }
    }

    public enum TargetPlatform
    {
        Other,
        iOS,
        Android,
        WinPhone,
        Windows
    }

    public static class Device
    {
        [Obsolete("Device.OS is obsolete. Please use RuntimePlatform instead.")]
        public static TargetPlatform OS { get; set; }

        // There is no separate UI thread here: the action runs at once.
        public static void BeginInvokeOnMainThread(Action actAction) => actAction();
    }

    public enum DependencyFetchTarget
    {
        GlobalInstance,
        NewInstance
    }

    public static class DependencyService
    {
        static readonly ConcurrentDictionary<Type, object> ms_dicServices = new ConcurrentDictionary<Type, object>();

        public static void RegisterSingleton<T>(T objService) where T : class => ms_dicServices[typeof(T)] = objService;

        /// <summary>
        /// dftTarget is ignored, so a NewInstance request gets the same registered object. Only
        /// objects given to RegisterSingleton are found. Xamarin.Forms also finds types registered
        /// with Register or marked with the Dependency attribute, and creates their instances
        /// itself.
        /// </summary>
        public static T Get<T>(DependencyFetchTarget dftTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            return ms_dicServices.TryGetValue(typeof(T), out var objService) ? (T)objService : null;
        }
    }
}
