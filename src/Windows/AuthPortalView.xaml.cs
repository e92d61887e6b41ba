/*
 * A user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows.Controls;
using System.CodeDom.Compiler;

namespace Amazon.Auth.Map.Windows
{
    /// <summary>
    /// Interaction logic for AuthPortalView.xaml
    /// </summary>
    public partial class AuthPortalView : UserControl
    {
        public AuthPortalView()
        {
            InitializeComponent();
        }
    }
}
