using Avalonia.Media;

namespace ZenveNo.Styles
{
    /// <summary>
    /// The close button's image (Styles.xaml resource btn_close_default): a blank placeholder, the art is not in the repo.
    /// </summary>
    public class btn_close_default : DrawingImage
    {
    }
}
