/*
 * Sealed radio button that adds nothing to RadioButton.
 */
namespace PellaLor.Common.Windows.Controls.Mono
{
    using System.Windows.Forms;

    public sealed class MonoRadioButtonEx : RadioButton
    {
    }
}
