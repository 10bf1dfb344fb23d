/*
 * Shell that only loads its XAML-declared layout when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace LorriTia
{
    public partial class AppShell : Shell
    {
        public AppShell()
        {
            InitializeComponent();
        }
    }
}
