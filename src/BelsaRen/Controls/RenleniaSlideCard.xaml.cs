/*
 * Card laid out as a Grid whose XAML content can bind to three dependency properties: an image
 * source, a title and a subtitle. Each property is registered with plain metadata, so its default
 * is null and setting it runs no callback; the CLR wrappers only forward to GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BelsaRen.Controls
{
    public partial class RenleniaSlideCard : Grid
    {
        public RenleniaSlideCard()
        {
            // Loads the card's XAML markup; any named parts it declares exist only after this
            // call.
            InitializeComponent();
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(RenleniaSlideCard), new PropertyMetadata());

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string), typeof(RenleniaSlideCard), new PropertyMetadata());

        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(RenleniaSlideCard), new PropertyMetadata());
    }
}
