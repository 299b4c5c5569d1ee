/*
 * Defines a web user control whose load handler is empty, so it adds no server-side behaviour.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
  public class RecalcBudgetedAmountTaskManager : System.Web.UI.UserControl
  {
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }
  }
}
