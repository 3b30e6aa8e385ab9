/*
 * Keeps a single Company object that is loaded lazily from a JSON file with fastJson and written
 * back on Save. After the first read the object stays cached. Later reads therefore see in-memory
 * edits, and only Save writes them to disk. Assigning Company replaces the cache without touching
 * the file.
 */
using System.IO;
using System.Text;
using RalsaNexBusiness.fastJson;

namespace RalsaNexBusiness.Repositories
{
    public class CompanyRepository : ICompanyRepository
    {
        private readonly ILogger _logger;
        private readonly string filename;

        private RalsaNexBusiness.Persistence.Company company;

        public CompanyRepository(string filename, ILogger logger)
        {
            this.filename = filename;
            _logger = logger;
        }

        /// <summary>
        /// This static slot holds a repository instance that callers can set and reach without
        /// passing one around.
        /// </summary>
        public static ICompanyRepository i { get; set; }

        public Persistence.Company Company
        {
            get
            {
                // The file is read at most once, and not at all if a value was assigned first. A
                // missing or unreadable file makes this getter throw.
                if (company == null)
                {
                    var json = ReadFromFile();
                    company = fastJson.JSON.Instance.ToObject<Persistence.Company>(json);
                }
                return company;
            }
            set
            {
                company = value;
            }
        }

        private string ReadFromFile()
        {
            return File.ReadAllText(filename, Encoding.UTF8);
        }

        public void Save()
        {
            // If nothing was loaded or assigned, nothing is written, so an untouched file keeps
            // its content.
            if (company == null) { return; }
            var json = JSON.Instance.ToJSON(company, false);
            WriteToFile(json);
        }

        private void WriteToFile(string json)
        {
            File.WriteAllText(filename, json);
        }
    }
}
