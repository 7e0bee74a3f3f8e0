/*
 * Supplies the SQLite data provider with its schema and seed data by reading two XML resources
 * embedded in the executing assembly into a DBStructure and a DBData object. Both overrides follow
 * one pattern: a missing resource gives an empty object, and a read failure is published through
 * ExceptionManager while the object, possibly partly filled, is still returned.
 */
using System;
using PellaLor.Enterprise.Diagnostics;

namespace PellaLor.Enterprise.Data.SQLite
{
	/// <summary>
	/// Summary description for SQLiteDataProviderTest.
	/// </summary>
	public class SQLiteDataProviderTest : SQLiteDataProvider
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SQLiteDataProviderTest()
		{
		}
		/// <summary>
		/// Reads in the database structure from XML
		/// </summary>
		/// <returns>Returns a DBStructure object</returns>
		protected override DBStructure GetDatabaseStructure()
		{
			DBStructure dbs= new DBStructure();

			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			System.IO.Stream stream = 
				asm.GetManifestResourceStream("PellaLor.Enterprise.SystemDiagnostics.Core.PellaLor.Enterprise.Data.SQLite.DBStructure.xml");
			if (stream != null)
			{
				try
				{
					System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(stream);
					// With no resolver, the reader does not fetch any external DTD or entity that
					// the resource's XML refers to.
					xtr.XmlResolver = null;
					dbs.ReadXml(xtr);
					xtr.Close();
				}
				catch(Exception ex)
				{
					// The exception is logged and swallowed, so the caller still gets dbs with
					// whatever was read before the failure.
					PellaLor.Enterprise.Diagnostics.ExceptionManager.Publish(ex);
				}
				finally
				{
					stream.Close();
				}
			}
			return dbs;
		}
		/// <summary>
		/// Reads in the database data from XML
		/// </summary>
		/// <returns>Returns a DBData object</returns>
		protected override DBData GetDatabaseData()
		{
			DBData dbd = new DBData();

			System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
			System.IO.Stream stream = 
				asm.GetManifestResourceStream("PellaLor.Enterprise.SystemDiagnostics.Core.PellaLor.Enterprise.Data.SQLite.DBData.xml");
			if (stream != null)
			{
				try
				{
					System.Xml.XmlTextReader xtr = new System.Xml.XmlTextReader(stream);
					xtr.XmlResolver = null;
					dbd.ReadXml(xtr);
					xtr.Close();
				}
				catch(Exception ex)
				{
					PellaLor.Enterprise.Diagnostics.ExceptionManager.Publish(ex);
				}
				finally
				{
					// This runs in finally, so the resource stream is released whether or not
					// reading succeeds.
					stream.Close();
				}
			}
			return dbd;
		}
	}
}
