/*
 * Callbacks a wizard page provides: its panel and navigation responses.
 */
using System.Windows.Forms;

namespace FenteVel
{
    public interface IWizardPage
    {
        Panel MainPanel { get; }
        void OnVisible();
        bool OnNext();
        bool OnBack();
        bool OnCancel();
    }
}
