namespace PellaLor.Common.Data
{
    /// <summary>
    /// Tells a destination database how many times the records of a table have been handed to
    /// IDatabaseObject.SetRecords during one conversion.
    /// </summary>
    public enum DatabaseConversionIterationEnum
    {
        /// <summary>
        /// The first call for the table: the destination table is emptied before the rows are
        /// written.
        /// </summary>
        First = 0,

        /// <summary>
        /// A following call for the same table: the rows are added to those already written.
        /// </summary>
        Second = 1
    }
}
