namespace Welririx.Billing.BusinessComponents
{
}
