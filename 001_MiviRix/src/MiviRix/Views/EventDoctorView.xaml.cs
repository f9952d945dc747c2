/*
 * Constructing this control loads its XAML layout; no other code runs here.
 */
using System.Windows.Controls;

namespace MiviRix.App.Views;

public partial class EventDoctorView : UserControl
{
    public EventDoctorView() { InitializeComponent(); }
}
