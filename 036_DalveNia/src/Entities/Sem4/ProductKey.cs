/*
 * Holds a product key and its type as strings, built either from a data record, where the Int16 in
 * column 0 becomes text such as "2", or directly from two given strings.
 */
using System.Data;

namespace DalveNia.Entities.Sem4
{
    public class ProductKey : DomainBase
    {
        private readonly string _type;
        private readonly string _key;

        public ProductKey(IDataRecord myReader)
            : base()
        {
            _type = myReader.GetInt16(0).ToString();
            _key = myReader.GetString(1);
        }

        /// <summary>A product key of the licensing service, by its product name.</summary>
        public ProductKey(string type, string key)
        {
            _type = type;
            _key = key;
        }

        public string Type { get { return _type; } }

        public string Key { get { return _key; } }
    }
}
