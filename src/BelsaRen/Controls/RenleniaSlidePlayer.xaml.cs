/*
 * Slide player that shows one element of its Slides collection at a time in a content control,
 * advancing on a timer or through left and right commands. Setting Slides rebuilds a row of
 * indicator radio buttons and shows the first slide. Every change of the displayed content, from
 * the timer or a command, is copied into CurrentSlideIndex by a value-change watcher. The timer
 * runs only while the control is loaded and stops once the user steps by hand.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using BelsaRen.Controls.Binder;

namespace BelsaRen.Controls
{
    [ContentProperty(nameof(Slides))]
    public partial class RenleniaSlidePlayer : UserControl
    {
        public static readonly DependencyProperty IntervalProperty =
            DependencyProperty.Register(nameof(Interval), typeof(TimeSpan), typeof(RenleniaSlidePlayer), new PropertyMetadata(TimeSpan.Zero, IntervalChanged));

        public static readonly DependencyProperty SlidesProperty =
            DependencyProperty.Register(nameof(Slides), typeof(SlideCollection), typeof(RenleniaSlidePlayer), new PropertyMetadata(default(SlideCollection), OnSlidesChanged));

        public static readonly DependencyProperty CurrentSlideIndexProperty =
            DependencyProperty.Register(nameof(CurrentSlideIndex), typeof(int), typeof(RenleniaSlidePlayer), new PropertyMetadata(0));

        public static readonly DependencyProperty ShowWizardProperty =
            DependencyProperty.Register(nameof(ShowWizard), typeof(bool), typeof(RenleniaSlidePlayer), new PropertyMetadata(true, ShowWizardChanged));

        public static readonly DependencyProperty MainHeightProperty =
            DependencyProperty.Register(nameof(MainHeight), typeof(double), typeof(RenleniaSlidePlayer), new PropertyMetadata(double.NaN));

        /// <summary>
        /// Shared by the Loaded and Unloaded handlers, both commands and LoopSwitch; its interval
        /// is set only through IntervalChanged.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public RenleniaSlidePlayer()
        {
            // Steps back one slide from the element given as parameter and halts automatic
            // cycling; the can-execute check allows this only after the first slide, so index 0 or
            // an element not in Slides (IndexOf gives -1) disables it.
            LeftButtonCommand = new Command<FrameworkElement>(content =>
            {
                PART_DisplayControl.Content = Slides[Slides.IndexOf(content) - 1];
                _timer.Stop();
            }, content =>
            {
                return Slides.IndexOf(content) > 0;
            });

            // Moves forward one slide and is enabled only below the last index, e.g. with 3 slides
            // for indices 0 and 1, and also for -1, which then shows slide 0.
            RightButtonCommand = new Command<FrameworkElement>(content =>
            {
                PART_DisplayControl.Content = Slides[Slides.IndexOf(content) + 1];
                _timer.Stop();
            }, content => Slides.IndexOf(content) < Slides.Count - 1);

            Loaded += (sender, e) =>
            {
                // Keeps LoopSwitch from being subscribed twice while the timer is already running.
                if (_timer.IsEnabled)
                {
                    return;
                }

                _timer.Tick += LoopSwitch;
                _timer.Start();
            };

            Unloaded += (sender, e) =>
            {
                _timer.Stop();
                _timer.Tick -= LoopSwitch;
            };

            InitializeComponent();

            // Must follow InitializeComponent, since PART_DisplayControl exists only after it.
            // SetCurrentValue updates the index without replacing a binding on CurrentSlideIndex;
            // content outside Slides yields -1.
            DependencyPropertyDescriptor.FromProperty(ContentControl.ContentProperty, typeof(UserControl)).AddValueChanged(PART_DisplayControl, (sender, args) =>
            {
                SetCurrentValue(CurrentSlideIndexProperty, Slides.IndexOf((FrameworkElement)PART_DisplayControl.Content));
            });
        }

        public TimeSpan Interval
        {
            get { return (TimeSpan)GetValue(IntervalProperty); }
            set { SetValue(IntervalProperty, value); }
        }

        public SlideCollection Slides
        {
            get { return (SlideCollection)GetValue(SlidesProperty); }
            set { SetValue(SlidesProperty, value); }
        }

        public int CurrentSlideIndex
        {
            get { return (int)GetValue(CurrentSlideIndexProperty); }
            set { SetValue(CurrentSlideIndexProperty, value); }
        }

        public bool ShowWizard
        {
            get { return (bool)GetValue(ShowWizardProperty); }
            set { SetValue(ShowWizardProperty, value); }
        }

        public double MainHeight
        {
            get { return (double)GetValue(MainHeightProperty); }
            set { SetValue(MainHeightProperty, value); }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand LeftButtonCommand { get; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public ICommand RightButtonCommand { get; }

        private static void ShowWizardChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var renleniaSlidePlayer = (RenleniaSlidePlayer)d;
            var partDisplayControl = renleniaSlidePlayer.PART_DisplayControl;

            // A shown wizard keeps the display in one grid row; hiding it lets the display span
            // two rows.
            Grid.SetRowSpan(partDisplayControl, e.NewValue is bool showWizard && showWizard ? 1 : 2);
        }

        private static void IntervalChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var player = (RenleniaSlidePlayer)d;
            player._timer.Interval = player.Interval;
        }

        private static void OnSlidesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var player = (RenleniaSlidePlayer)d;
            // A null or empty collection returns early, leaving the previous indicators and
            // displayed slide in place.
            if (player.Slides?.Any() != true)
            {
                return;
            }

            player.PART_RadioButtonContainer.Children.Clear();
            foreach (var slide in player.Slides)
            {
                var radioButton = new RadioButton
                {
                    IsEnabled = false
                };

                if (Application.Current.TryFindResource("RadioButtonStyle.SlidePlayer") is Style style)
                {
                    radioButton.Style = style;
                }

                // Each indicator follows its slide's IsVisible, so the button of the displayed
                // slide appears checked; being disabled, the buttons only show position.
                radioButton.SetBinding(ToggleButton.IsCheckedProperty, new Binding
                {
                    Source = slide,
                    Path = new PropertyPath("IsVisible"),
                    Mode = BindingMode.OneWay
                });

                player.PART_RadioButtonContainer.Children.Add(radioButton);
            }

            player.PART_DisplayControl.Content = player.Slides.First();
        }

        private void LoopSwitch(object sender, EventArgs e)
        {
            var index = Slides.IndexOf((FrameworkElement)PART_DisplayControl.Content);
            // Wraps around: with 3 slides, index 2 goes to 0, and an element not found (-1) also
            // restarts at 0.
            index = index >= Slides.Count - 1 ? 0 : index + 1;
            PART_DisplayControl.Content = Slides[index];
            // Asks WPF to re-query CanExecute so the left and right buttons reflect the new
            // position.
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
