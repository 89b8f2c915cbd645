namespace RalmeTec.ViewModel.GeneralizeModel
{
    /// <summary>
    /// A combo box entry whose shown text (FieldName) differs from the value the code reads
    /// (FieldValue).
    /// </summary>
    public class ComboBoxOption
    {
        public string FieldName { get; set; }

        public string FieldValue { get; set; }
    }
}
