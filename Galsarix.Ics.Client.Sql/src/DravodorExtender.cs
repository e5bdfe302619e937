/*
 * Adjusts an invoice fetch command that has already been built for Visma Business on MS SQL
 * Server, by renaming two Actor column references in its SQL text. It throws NotSupportedException
 * when the order module or bundles are enabled in the settings.
 */
namespace Galsarix.Ics.Client.Sql
{
    using System;
    using System.Data;
    using System.Data.OleDb;
    using Newtonsoft.Json;
    using ServiceContracts;
    using Library;

    /// <summary>
    /// Fixes a problem importing external numbers when VismaBusiness runs on MS SQL Server
    /// </summary>
    public class DravodorExtender : IFetchInvoiceCommandExtender
    {
        public VismaBusinessSettings Settings { get; private set; }

        public DravodorExtender(VismaBusinessSettings settings)
        {
            Settings = settings;
        }

        public IDbCommand GetFetchInvoiceCommand(IDbConnection connection, IDbTransaction transaction, IDbCommand command, bool exportOpenOnly, Range range)
        {
            if (Settings.UseOrderModule)
                throw new NotSupportedException("UseOrderModule is not supported");
            if (Settings.UseBundles)
                throw new NotSupportedException("UseBundles is not supported");

            // Each occurrence anywhere in the text is replaced with a case-sensitive match, and
            // the same command object is changed and returned.
            command.CommandText = command.CommandText.Replace("Actor.PNo", "Actor.ViPNo").Replace("Actor.PArea", "Actor.ViPArea");
            
            return command;
        }
    }
}
