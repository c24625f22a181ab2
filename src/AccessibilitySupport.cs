/*
 * Builds accessibility helpers for a WPF app. A dialog lets the user pick or type an
 * acknowledgement message. A global hook recolours brushes to system colours when high contrast is
 * on. An attached property makes text blocks announce their changes to screen readers. A
 * multi-value converter builds spoken names for list rows. The theming starts from a module
 * initializer, so every element that loads is tracked with no opt-in; elements are detached again
 * when they unload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace ZendaTec;
/// <summary>
/// Message is set only when the user confirms non-blank text, and it is stored trimmed; cancelling
/// leaves it empty.
/// </summary>
public sealed class AcknowledgementWindow : Window{public string Message{get;private set;}="";
public AcknowledgementWindow(Window owner){Owner=owner;Title=L.T("AckComposer_Title");Width=Math.Min(620,SystemParameters.WorkArea.Width);MaxHeight=SystemParameters.WorkArea.Height;MaxWidth=SystemParameters.WorkArea.Width;MinWidth=320;MinHeight=300;SizeToContent=SizeToContent.Height;ResizeMode=ResizeMode.CanResize;WindowStartupLocation=WindowStartupLocation.CenterOwner;Background=new SolidColorBrush(Color.FromRgb(248,250,252));
var panel=new StackPanel{Margin=new Thickness(24)};panel.Children.Add(new TextBlock{Text=Title,FontSize=22,FontWeight=FontWeights.SemiBold,TextWrapping=TextWrapping.Wrap});panel.Children.Add(new TextBlock{Text=L.T("AckComposer_Help"),Margin=new Thickness(0,10,0,16),TextWrapping=TextWrapping.Wrap});
var choices=new ComboBox{Margin=new Thickness(0,0,0,12),MinHeight=44};foreach(var key in new[]{"AckComposer_Investigating","AckComposer_Fixing","AckComposer_Waiting","AckComposer_Custom"})choices.Items.Add(L.T(key));AutomationProperties.SetName(choices,L.T("AckComposer_Title"));panel.Children.Add(choices);
var message=new TextBox{AcceptsReturn=true,TextWrapping=TextWrapping.Wrap,Height=110,MaxLength=1200,Padding=new Thickness(10),VerticalScrollBarVisibility=ScrollBarVisibility.Auto};AutomationProperties.SetName(message,L.T("AckComposer_Help"));panel.Children.Add(message);
var buttons=new WrapPanel{Orientation=Orientation.Horizontal,HorizontalAlignment=HorizontalAlignment.Right,Margin=new Thickness(0,18,0,0)};var cancel=new Button{Content=L.T("AckComposer_Cancel"),IsCancel=true,Padding=new Thickness(18,8,18,8),Margin=new Thickness(0,0,10,0)};
// Clicking confirm while the box holds only whitespace does nothing, so the dialog stays open
// rather than returning an empty message.
var confirm=new Button{Content=L.T("Runtime_Acknowledge"),Padding=new Thickness(18,8,18,8),Style=owner.TryFindResource("ButtonPrimary") as Style};confirm.Click+=(_,_)=>{if(!string.IsNullOrWhiteSpace(message.Text)){Message=message.Text.Trim();DialogResult=true;}};
// The fourth choice (index 3) is the custom entry, so it clears the box instead of copying its own
// label. Selecting all afterwards lets typing replace a preset at once.
message.TextChanged+=(_,_)=>confirm.IsEnabled=!string.IsNullOrWhiteSpace(message.Text);choices.SelectionChanged+=(_,_)=>{message.Text=choices.SelectedIndex==3?"":(choices.SelectedItem?.ToString()??"");message.Focus();message.SelectAll();};buttons.Children.Add(cancel);buttons.Children.Add(confirm);panel.Children.Add(buttons);
// M11 is the horizontal scale of the main window's content, so the dialog matches the user's zoom;
// any other owner gets 1.
double scale=owner is MainWindow main?main.AccessibleContent.LayoutTransform.Value.M11:1;panel.LayoutTransform=new ScaleTransform(scale,scale);
// Focus goes back to the acknowledge button after the dialog has closed, through the dispatcher.
// Setting the index last fires SelectionChanged, which fills the first preset and enables confirm
// through TextChanged.
Content=new ScrollViewer{Content=panel,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,HorizontalScrollBarVisibility=ScrollBarVisibility.Auto};Closed+=(_,_)=>owner.Dispatcher.BeginInvoke(()=>{if(owner is MainWindow oldMain)oldMain.AckButton.Focus();});choices.SelectedIndex=0;}}
public static class AccessibilitySupport{public static bool HighContrast=>ContrastOverride??SystemParameters.HighContrast;
/// <summary>
/// Palette holds one shared brush per source colour, ink role and opacity. ManagedBrushes marks
/// those shared brushes so Adapt can recognise its own output.
/// </summary>
internal static bool? ContrastOverride;static readonly Dictionary<(Color Color,bool Ink,double Opacity),SolidColorBrush> Palette=new();
static readonly HashSet<Brush> ManagedBrushes=new();
/// <summary>
/// The weak table keeps each element's value-changed handlers so DetachTheme can remove them,
/// without keeping unloaded elements alive.
/// </summary>
static readonly ConditionalWeakTable<FrameworkElement,List<(DependencyPropertyDescriptor Descriptor,EventHandler Handler)>> Hooks=new();
public static readonly DependencyProperty AnnounceProperty=DependencyProperty.RegisterAttached("Announce",typeof(bool),typeof(AccessibilitySupport),new PropertyMetadata(false,AnnounceChanged));
static readonly DependencyPropertyDescriptor TextDescriptor=DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty,typeof(TextBlock));
/// <summary>
/// Loaded is handled even when marked handled. The attach waits for Loaded priority so templates
/// have built their children, and it skips elements already unloaded. A system setting change
/// recolours the palette on the UI thread.
/// </summary>
[ModuleInitializer]internal static void Initialize(){EventManager.RegisterClassHandler(typeof(FrameworkElement),FrameworkElement.LoadedEvent,new RoutedEventHandler((sender,_)=>{var element=(FrameworkElement)sender;element.Dispatcher.BeginInvoke(DispatcherPriority.Loaded,()=>{if(element.IsLoaded)AttachTree(element);});}),true);EventManager.RegisterClassHandler(typeof(FrameworkElement),FrameworkElement.UnloadedEvent,new RoutedEventHandler((sender,_)=>DetachTheme((FrameworkElement)sender)),true);SystemParameters.StaticPropertyChanged+=(_,_)=>Application.Current?.Dispatcher.BeginInvoke(UpdatePalette);}
/// <summary>
/// Brushes already in ManagedBrushes are returned as they are, so adapted brushes never get adapted
/// again. Non-solid and fully transparent brushes pass through unchanged. There is one shared brush
/// per (colour, ink, opacity) that keeps the source's opacity; UpdatePalette recolours it in place.
/// </summary>
static Brush Adapt(Brush brush,bool ink){if(ManagedBrushes.Contains(brush)||brush is not SolidColorBrush{Color.A:>0}source)return brush;var key=(source.Color,ink,source.Opacity);if(!Palette.TryGetValue(key,out var adapted)){adapted=new SolidColorBrush(HighContrast?(ink?SystemColors.WindowTextColor:SystemColors.WindowColor):source.Color){Opacity=source.Opacity};Palette[key]=adapted;ManagedBrushes.Add(adapted);}return adapted;}
/// <summary>
/// Recolouring in place updates every element that shares a brush without setting any property
/// again. For example, a foreground red brush becomes WindowTextColor in high contrast and red
/// again when it ends.
/// </summary>
static void UpdatePalette(){foreach(var (key,brush)in Palette)brush.Color=HighContrast?(key.Ink?SystemColors.WindowTextColor:SystemColors.WindowColor):key.Color;}
/// <summary>
/// Each tracked property gets its own flags. "updating" stops Refresh's own SetCurrentValue from
/// scheduling another pass. "pending" merges a burst of changes into one callback at DataBind
/// priority, and the callback skips elements detached in the meantime. SetCurrentValue swaps the
/// brush without replacing bindings or style values. The first Refresh adapts the brush already
/// present.
/// </summary>
static void AttachTheme(FrameworkElement element){if(Hooks.TryGetValue(element,out _))return;var hooks=new List<(DependencyPropertyDescriptor,EventHandler)>();Hooks.Add(element,hooks);void Track(DependencyProperty property,bool ink){var descriptor=DependencyPropertyDescriptor.FromProperty(property,element.GetType());bool updating=false,pending=false;void Refresh(){if(updating||element.GetValue(property)is not Brush current)return;var next=Adapt(current,ink);if(current==next)return;updating=true;try{element.SetCurrentValue(property,next);}finally{updating=false;}}void Reapply(object? sender,EventArgs args)=>Schedule();void Schedule(){if(updating||pending)return;pending=true;element.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,()=>{pending=false;if(Hooks.TryGetValue(element,out _))Refresh();});}var handler=new EventHandler(Reapply);hooks.Add((descriptor,handler));descriptor.AddValueChanged(element,handler);Refresh();}
// Backgrounds map to the window colour; foregrounds and borders count as ink and map to the text
// colour.
if(element is Control){Track(Control.BackgroundProperty,false);Track(Control.ForegroundProperty,true);Track(Control.BorderBrushProperty,true);}
// A Border inside a Thumb uses ink for its background, so scrollbar thumbs stay visible against a
// window-coloured track.
if(element is TextBlock){Track(TextBlock.BackgroundProperty,false);Track(TextBlock.ForegroundProperty,true);}if(element is Border){Track(Border.BackgroundProperty,element.TemplatedParent is System.Windows.Controls.Primitives.Thumb);Track(Border.BorderBrushProperty,true);}if(element is Panel)Track(Panel.BackgroundProperty,false);if(element is Shape){Track(Shape.FillProperty,true);Track(Shape.StrokeProperty,true);}}
/// <summary>
/// Removing the table entry lets a later Loaded attach the element again.
/// </summary>
static void DetachTheme(FrameworkElement element){if(!Hooks.TryGetValue(element,out var hooks))return;foreach(var (descriptor,handler)in hooks)descriptor.RemoveValueChanged(element,handler);Hooks.Remove(element);}
/// <summary>
/// RefreshTheme recolours first, then walks the visual tree, so elements created since the last
/// load are hooked too.
/// </summary>
public static void RefreshTheme(DependencyObject root){UpdatePalette();AttachTree(root);}static void AttachTree(DependencyObject root){if(root is FrameworkElement element)AttachTheme(element);for(int i=0;i<VisualTreeHelper.GetChildrenCount(root);i++)AttachTree(VisualTreeHelper.GetChild(root,i));}
public static void SetAnnounce(DependencyObject d,bool value)=>d.SetValue(AnnounceProperty,value);public static bool GetAnnounce(DependencyObject d)=>(bool)d.GetValue(AnnounceProperty);
/// <summary>
/// The live setting is set for both true and false. Turning announcing on for a text block that is
/// already loaded attaches at once, because its Loaded event has already passed.
/// </summary>
static void AnnounceChanged(DependencyObject d,DependencyPropertyChangedEventArgs e){if(d is not TextBlock text)return;AutomationProperties.SetLiveSetting(text,AutomationLiveSetting.Polite);if((bool)e.NewValue){text.Loaded+=Attach;text.Unloaded+=Detach;if(text.IsLoaded)Attach(text,new());}else{text.Loaded-=Attach;text.Unloaded-=Detach;Detach(text,new());}}
/// <summary>
/// Attach removes before adding, so repeated Loaded events never stack duplicate handlers.
/// </summary>
static void Attach(object sender,RoutedEventArgs e){TextDescriptor.RemoveValueChanged(sender,Changed);TextDescriptor.AddValueChanged(sender,Changed);}static void Detach(object sender,RoutedEventArgs e)=>TextDescriptor.RemoveValueChanged(sender,Changed);
/// <summary>
/// Text that is blank or equal to one of the four listed localized strings is not announced.
/// </summary>
internal static bool ShouldAnnounce(string text)=>!string.IsNullOrWhiteSpace(text)&&!new[]{"Action_LoadingLive","Action_LiveLoaded","Dyn_185","Xaml_142"}.Any(key=>text==L.T(key));
/// <summary>
/// The peer is created when none exists yet, so the live-region event can still be raised; hidden
/// text blocks stay silent.
/// </summary>
static void Changed(object? sender,EventArgs e){if(sender is TextBlock text&&text.IsVisible&&ShouldAnnounce(text.Text)){var peer=UIElementAutomationPeer.FromElement(text)??UIElementAutomationPeer.CreatePeerForElement(text);peer?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);}} }
/// <summary>
/// The row is the first value of a known row type. A monitor reads as "Name, Pill", e.g. "Web,
/// Down". A non-blank string parameter is a format key wrapped around that name. Anything else
/// gives an empty name.
/// </summary>
public sealed class AccessibleItemNameConverter : System.Windows.Data.IMultiValueConverter{public object Convert(object[]values,Type targetType,object parameter,System.Globalization.CultureInfo culture){var row=values.FirstOrDefault(v=>v is MonitorRowView||v is AgentRowView||v is AlertEventView);string generated=row is MonitorRowView monitor?$"{monitor.Name}, {monitor.Pill}":row is AgentRowView agent?agent.Title:row is AlertEventView alert?L.F("A11y_IncidentName",alert.Summary,alert.IncidentId):"";return parameter is string formatKey&&!string.IsNullOrWhiteSpace(formatKey)?L.F(formatKey,generated):generated;}public object[]ConvertBack(object value,Type[]targetTypes,object parameter,System.Globalization.CultureInfo culture)=>throw new NotSupportedException();}
