using System.Data;

namespace DalveNia.Entities.Sem4
{
    /// <summary>
    /// Filter configuration
    /// </summary>
    public sealed class FilterConfiguration : DomainBase
    {
        private string _name;
        private string _value;

        /// <summary>
        /// Column 0 must not be null, since GetString would throw; the value in column 1 may be
        /// null and stays null.
        /// </summary>
        public FilterConfiguration(IDataRecord myReader)
            : base()
        {
            _name = myReader.GetString(0);
            if (!myReader.IsDBNull(1))
            {
                _value = myReader.GetString(1);
            }
        }

        /// <summary>Gets the name.</summary>
        /// <value><c>string</c> The name.</value>
        public string Name { get { return _name; } }

        /// <summary>Gets the value.</summary>
        /// <value>The value.</value>
        public string Value { get { return _value; } }
    }
}
