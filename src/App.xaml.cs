/*
 * Creates the application and gives its window an AppShell as root content.
 */
using Microsoft.Maui.Controls;

namespace LorriTia
{
    public partial class App : Application
    {
        public App()
        {
            InitializeComponent();
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new AppShell());
        }
    }
}
