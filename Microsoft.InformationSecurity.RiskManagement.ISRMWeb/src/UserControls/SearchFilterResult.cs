namespace Microsoft.InformationSecurity.RiskManagement.ISRMWeb.UserControls
{
    /// <summary>
    /// A search filter: a field, an operator and the values it compares with.
    /// </summary>
    public class SearchFilterResult
    {
        public string FieldName { get; set; }

        public string Operator { get; set; }

        public string[] Values { get; set; }
    }
}
