/*
 * Holds one name/value row read from a data record; the integer in column 1 is kept as decimal
 * text, so 5 becomes "5".
 */
using System.Data;

namespace DalveNia.Entities.Sem4
{
    public class PostProcessing : DomainBase
    {
        private readonly string _name;
        private readonly string _value;

        public PostProcessing(IDataRecord myReader)
            : base()
        {
            _name = myReader.GetString(0);
            _value = myReader.GetInt32(1).ToString();
        }

        public string Name { get { return _name; } }

        public string Value { get { return _value; } }
    }
}
