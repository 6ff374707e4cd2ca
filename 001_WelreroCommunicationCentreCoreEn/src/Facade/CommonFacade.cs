namespace Welrero.CommunicationCentre.Core.EntityCore.Facade
{
    using global::Welrero.CommunicationCentre.Core.EntityCore.Extensions;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class CommonFacade
    {
        #region functionality

        /// <summary>
        /// Executes a stored procedure whose name and parameters are given.
        /// </summary>
        /// <param name="storedProcedureName">The name of the stored procedure to execute.</param>
        /// <param name="parameters">The parameters to send to the stored procedure, in jsob form. For example { 'Id' : 0, 'Name' : 'test } </param>
        /// <exception cref="Exception">When the parameters parameters could not be processed correctly.</exception>
        /// <exception cref="Exception">When an error occurs while executing the stored procedure.</exception>
        public void HandleSubroutine(string storedProcedureName, dynamic parameters)
        {
            var cleanedProcedureName = SqlHelper.PreventInjection(storedProcedureName);

            // Ooze out the dictionary objects.
            Dictionary<string, object> dictionaryParameters = new Dictionary<string, object>();
            try
            {
                foreach (JProperty item in parameters)
                {
                    if (!Regex.IsMatch(item.Name, "^[A-Za-z0-9_]+$"))
                    {
                        throw new ArgumentException("Invalid parameter name: " + item.Name);
                    }

                    dictionaryParameters.Add(item.Name, item.Value.ToString());
                }

                if (dictionaryParameters.Count > 0)
                {
                    cleanedProcedureName = cleanedProcedureName + " @" + string.Join(", @", dictionaryParameters.Keys);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("The given parameters could not be processed correctly. Please check that they are in valid Json format. | " + ex.Message);
            }

            try
            {
                // Not executing CheckForExistingStoredProceduresAndRunScripts here as this method will only be called when something already went
                // wrong, most likely because of the absence of a stored procedure and unexisting data.
                // Executing it here would result in an endless loop.
                SqlHelper.ExecuteSqlStatement(cleanedProcedureName, dictionaryParameters);
            }
            catch (Exception)
            {
                throw new Exception("An error occured handling a subroutine with the name " + storedProcedureName + ".");
            }
        }
        #endregion functionality
    }
}
