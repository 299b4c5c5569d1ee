#region Using Directives
using System;
using Welririx.UI.Web.Controls;
#endregion
namespace Welririx.Billing
{
    /// <summary>
    /// Page that hosts the cancel plan popup; all behaviour sits in BudgetBillingCancelPlanApplet.
    /// </summary>
    public class BudgetBillingCancelPlan : Page
    {
        #region Private Methods

        /// <summary>
        /// Executes when the Page is loaded.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">EventArgs</param>
        private void Page_Load(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
