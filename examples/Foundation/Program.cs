using System;
using System.ComponentModel;
using System.Data.Common;
using Welrero.CommunicationCentre.Foundation;
using Welrero.CommunicationCentre.Foundation.Query;

namespace FoundationExample
{
    /// <summary>
    /// Builds a query on contacts, writes it as XML and reads it back, takes the persistence provider
    /// from the configuration, and prints the SQL that the provider makes to insert a contact and to
    /// fetch the contacts of the query. No database is opened: running that SQL needs SQL Server.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            using (var session = new Session())
            {
                // 1. The provider the configuration names for the providerName of the connection
                //    string Welrero.CommunicationCentre.Settings.Database.
                Console.WriteLine("Provider: " + session.PersistenceProvider.GetType().FullName);

                // 2. The mapping of Contact over the provider's schema, read from the file
                //    StaticResources.MappingSchemaPath names (MappingSchema.xml beside the program).
                Console.WriteLine("Mapped entities: " + session.Schema.EntitySchema.Entities.Count);

                using (var builder = new ExpressionBuilder(typeof(Contact)))
                {
                    // 3. A query: contacts whose name starts with "Jan" and that have an e-mail
                    //    address, by name.
                    Expression query = builder["Name"].Like("Jan%").And(builder["Email"].IsNotNull()).OrderBy(builder["Name"]);
                    Console.WriteLine();
                    Console.WriteLine("Query: " + query);

                    // 4. The query as XML (the form the web services exchange), and read back.
                    TypeConverter converter = TypeDescriptor.GetConverter(typeof(Expression));
                    string xml = (string)converter.ConvertTo(query, typeof(string));
                    Console.WriteLine();
                    Console.WriteLine("As XML:");
                    Console.WriteLine(xml);
                    var readBack = (Expression)converter.ConvertFrom(xml);
                    Console.WriteLine();
                    Console.WriteLine("Read back: " + (readBack.Equals(query) ? "equal to the query" : "differs from the query: " + readBack));

                    // 5. The SQL to insert a new contact and to fetch the contacts of the query.
                    var contact = session.Create<Contact>();
                    contact.Name = "Jan Jansen";
                    contact.Email = "jan@example.com";
                    Print("Insert", session.PersistenceProvider.CreateInsertCommand(typeof(Contact), contact));
                    Print("Fetch", session.PersistenceProvider.CreateFetchAllCommand(readBack));
                }
            }
        }

        private static void Print(string title, DbCommand command)
        {
            Console.WriteLine();
            Console.WriteLine(title + " SQL:");
            Console.WriteLine(command.CommandText);
            foreach (DbParameter parameter in command.Parameters)
            {
                Console.WriteLine("  {0} ({1}) = {2}", parameter.ParameterName, parameter.DbType, parameter.Value);
            }
        }
    }
}
