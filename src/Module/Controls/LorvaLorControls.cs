/*
 * Two styled WPF controls: an image button and a text box. Setting the button's ImageUrl runs a
 * static callback that loads the image through Utils and stores it. The callback then sets the
 * button's Image and ImageVisibility properties. Both raise PropertyChanged, so anything bound to
 * them can follow. The other dependency properties only carry values such as corner radius,
 * brushes, image size, stretch, dock position and margins for the control's style to use. The text
 * box takes focus on the first mouse press and selects all its text. It shows the shared virtual
 * keyboard while it holds keyboard focus and hides it again on losing focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using Lorvalor.Client.DraraVex;
// LorvaLor button card that user can customize the border and insert image( url source ) to present a card.
namespace Lorvalor.Client.Module.Controls
{
    public class LorvaLorButton : Button, INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to a zero radius; AffectsRender makes WPF redraw the control whenever the value
        /// changes.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Both state brushes default to Transparent, so nothing is painted for those states until
        /// a style or caller sets a brush.
        /// </summary>
        public static readonly DependencyProperty BackgroundSelectedProperty = DependencyProperty.Register("BackgroundSelected", typeof(Brush),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackgroundPressedProperty = DependencyProperty.Register("BackgroundPressed", typeof(Brush),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        #region notifiy
        /// <summary>
        /// Because of Conditional("DEBUG"), calls to this method are compiled away in non-DEBUG
        /// builds. TypeDescriptor looks up the name among the object's public properties.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                string msg = "Invalid property name: " + propertyName;
                // A missing name only throws when the flag is true; otherwise the check ends
                // silently.
                if(ThrowOnInvalidPropertyName)
                    throw new Exception(msg);
            }
        }

        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Forwards with verification requested, so property setters can pass only the name.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName, true);
        }

        protected virtual void OnPropertyChanged(string propertyName, bool verifyPropertyName)
        {
            // Notify any bound elements that the text has changed.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
                propertyChanged(this, args);
            }
        }
        #endregion
        /// <summary>
        /// Overriding the DefaultStyleKey metadata makes WPF look for a style keyed by this type
        /// rather than by the base Button type.
        /// </summary>
        static LorvaLorButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LorvaLorButton), new FrameworkPropertyMetadata(typeof(LorvaLorButton)));
        }

        public LorvaLorButton()
        {
            DefaultStyleKey = typeof(LorvaLorButton);
        }

        #region property
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)this.GetValue(CornerRadiusProperty); }
            set { this.SetValue(CornerRadiusProperty, value); }
        }

        public Brush BackgroundSelected
        {
            get { return (Brush)this.GetValue(BackgroundSelectedProperty); }
            set { this.SetValue(BackgroundSelectedProperty, value); }
        }

        public Brush BackgroundPressed
        {
            get { return (Brush)this.GetValue(BackgroundPressedProperty); }
            set { this.SetValue(BackgroundPressedProperty, value); }
        }

        /// <summary>
        /// Starts as an empty BitmapImage, so the getter returns an object even before any URL has
        /// loaded.
        /// </summary>
        BitmapImage image = new BitmapImage();
        public BitmapImage Image
        {
            get { return image; }
            set
            {
                image = value;
                // Dependency-property changes notify bindings on their own. Image and
                // ImageVisibility are plain fields, so their setters must raise PropertyChanged.
                OnPropertyChanged("Image");
            }
        }

        Thickness contentMargin;
        public Thickness ContentMargin
        {
            get { return contentMargin; }
            set
            {
                contentMargin = value;
            }
        }
        Visibility imageVisibility = Visibility.Collapsed;
        public Visibility ImageVisibility
        {
            get { return imageVisibility; }
            set
            {
                // Hidden is stored as Collapsed. For example, setting Hidden leaves Collapsed,
                // which also frees the layout space the image would have kept.
                if (value == Visibility.Hidden)
                {
                    imageVisibility = Visibility.Collapsed;
                }
                else
                {
                    imageVisibility = value;
                }
                OnPropertyChanged("ImageVisibility");
            }
        }



        #endregion

        #region DepedencyProperties       
        /// <summary>
        /// String.Empty is the default, so a new button shows no image. Every change to ImageUrl is
        /// routed through ImageUrlChanged.
        /// </summary>
        public static readonly DependencyProperty ImageUrlProperty = DependencyProperty.Register("ImageUrl",
                                                    typeof(string), typeof(LorvaLorButton),
                                                    new FrameworkPropertyMetadata(string.Empty,
                                                        FrameworkPropertyMetadataOptions.AffectsRender,
                                                        new PropertyChangedCallback(ImageUrlChanged)));

        public string ImageUrl
        {
            get { return (string)this.GetValue(ImageUrlProperty); }
            set { this.SetValue(ImageUrlProperty, value); }
        }

        /// <summary>
        /// Left is the default dock position.
        /// </summary>
        public static readonly DependencyProperty ImagePositionProperty = DependencyProperty.Register("ImagePosition", typeof(Dock),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(Dock.Left, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Image display position inside button
        /// Top, Left, Bottom, Right
        /// </summary>
        public Dock ImagePosition
        {
            get { return (Dock)this.GetValue(ImagePositionProperty); }
            set { this.SetValue(ImagePositionProperty, value); }
        }


        /// <summary>
        /// A new button uses a 30 by 30 image.
        /// </summary>
        public static readonly DependencyProperty ImageSizeProperty = DependencyProperty.Register("ImageSize", typeof(Size),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(new Size(30, 30), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Image size for button
        /// </summary>
        public Size ImageSize
        {
            get { return (Size)this.GetValue(ImageSizeProperty); }
            set { this.SetValue(ImageSizeProperty, value); }
        }


        /// <summary>
        /// Uniform scaling is the default: the image fits inside its box and keeps its aspect
        /// ratio.
        /// </summary>
        public static readonly DependencyProperty ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(Stretch),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(Stretch.Uniform, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Image stretch defination for button image
        /// </summary>
        public Stretch ImageStretch
        {
            get { return (Stretch)this.GetValue(ImageStretchProperty); }
            set { this.SetValue(ImageStretchProperty, value); }
        }


        /// <summary>
        /// Both the image margin and the text margin default to 5 on every side.
        /// </summary>
        public static readonly DependencyProperty ImageMarginProperty = DependencyProperty.Register("ImageMargin", typeof(Thickness),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(new Thickness(5), FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Inside margin for image
        /// </summary>
        public Thickness ImageMargin
        {
            get { return (Thickness)this.GetValue(ImageMarginProperty); }
            set { this.SetValue(ImageMarginProperty, value); }
        }

        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register("TextMargin", typeof(Thickness),
                    typeof(LorvaLorButton), new FrameworkPropertyMetadata(new Thickness(5), FrameworkPropertyMetadataOptions.AffectsRender));


        public Thickness TextMargin
        {
            get { return (Thickness)this.GetValue(TextMarginProperty); }
            set { this.SetValue(TextMarginProperty, value); }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Image url has changed, update the button image control source.
        /// </summary>
        /// <param name="sender">Sender (LorvaLorButton)</param>
        /// <param name="e">Event args (url)</param>
        private static void ImageUrlChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {

            String imageUrl = (String)e.NewValue;
            // The callback is registered only for this type, so the cast yields this button.
            LorvaLorButton _this = sender as LorvaLorButton;

            // A null or empty URL hides the image without changing Image, so the previous bitmap
            // stays stored while it is collapsed.
            if (string.IsNullOrEmpty(imageUrl))
            {
                _this.ImageVisibility = Visibility.Collapsed;
                return;
            }

            // The URL is passed to Utils together with the name of the assembly that contains this
            // control.
            var image = Utils.GetImageFromFileOrResources(imageUrl, Assembly.GetExecutingAssembly().GetName().Name);

            if (image != null)
            {
                // Image is assigned before visibility, so the bitmap is already in place when the
                // image becomes visible.
                _this.Image = image;
                _this.ImageVisibility = Visibility.Visible;
            }
            else
            {
                // When the lookup returns null, the image is replaced with an empty bitmap and
                // collapsed, so an image from an earlier URL is not left showing.
                _this.Image = new BitmapImage();
                _this.ImageVisibility = Visibility.Collapsed;
            }
        }
        #endregion
    }
    public class LorvaLorTextBox : TextBox
    {
        /// <summary>
        /// The text box repeats the button's corner-radius and selected-background properties with
        /// the same defaults. They are registered under its own owner type.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius),
                   typeof(LorvaLorTextBox), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackgroundSelectedProperty = DependencyProperty.Register("BackgroundSelected", typeof(Brush),
                   typeof(LorvaLorTextBox), new FrameworkPropertyMetadata(Brushes.Transparent, FrameworkPropertyMetadataOptions.AffectsRender));

        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)this.GetValue(CornerRadiusProperty); }
            set { this.SetValue(CornerRadiusProperty, value); }
        }

        public Brush BackgroundSelected
        {
            get { return (Brush)this.GetValue(BackgroundSelectedProperty); }
            set { this.SetValue(BackgroundSelectedProperty, value); }
        }

        public LorvaLorTextBox()
        {
            // Uses the stock TextBox style key, so without other styling the control looks like a
            // plain TextBox.
            DefaultStyleKey = typeof(TextBox);
            // Handlers are attached here, so every instance gets the focus and keyboard behaviour
            // without any XAML setup.
            Loaded += LorvaLorTextBox_Loaded;
            PreviewMouseDown += LorvaLorTextBox_PreviewMouseDown;
            GotKeyboardFocus += LorvaLorTextBox_GotKeyboardFocus;
            LostKeyboardFocus += LorvaLorTextBox_LostKeyboardFocus;
        }

        void LorvaLorTextBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once the control is loaded, so UIHelper receives a control that is already in
            // the visual tree.
            UIHelper.SetInheritedStyle(this);
        }

        void LorvaLorTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var textbox = sender as TextBox;
            // This only applies when focus is not yet inside the box. Once focused, presses go
            // through normally, so the user can place the caret or drag a selection.
            if (textbox != null && !textbox.IsKeyboardFocusWithin)
            {
                textbox.Focus();
                // Marking the first press handled stops the TextBox from placing the caret, which
                // would otherwise undo the SelectAll done when focus arrives.
                e.Handled = true;
            }
        }

        void LorvaLorTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Every focus gain opens the shared virtual keyboard, whether it came from the mouse,
            // the Tab key or code.
            VirtualKeyboardManager.Instance.ShowKeyboard(null);
            // Selecting all lets the next typed input replace the whole existing text.
            this.SelectAll();
        }

        void LorvaLorTextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Pairs with the focus handler, so the keyboard is shown only while this box has
            // keyboard focus.
            VirtualKeyboardManager.Instance.HideKeyboard();
        }
    }
}
