// Stand-in for the GeneXus .NET runtime, which no registry serves here: only the types and members
// that this project calls, written from its callers. Database work is handed to Microsoft.Data.Sqlite.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Utils;
using Microsoft.Data.Sqlite;

namespace GeneXus.Configuration {
   public static class Config
   {
      public static string ConfigFileName = Path.Combine(AppContext.BaseDirectory, "client.exe.config");

      /// <summary>The appSettings of the configuration file, read anew on each call.</summary>
      public static Dictionary<string, string> Settings( )
      {
         return XDocument.Load(ConfigFileName).Descendants("add").ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
      }

      public static string GetValue( string key )
      {
         return Settings().GetValueOrDefault(key);
      }
   }
}

namespace GeneXus.Data {
   public interface IGxDataStore
   {
      IDbConnection Connection { get; }
   }

   internal class GxDataStore : IGxDataStore
   {
      public GxDataStore( string connectionString )
      {
         Connection = new SqliteConnection(connectionString);
      }

      public IDbConnection Connection { get; }
   }

   public static class DataStoreUtil
   {
      /// <summary>A data store for each Connection-NAME setting, whose value is the connection string.</summary>
      public static void LoadDataStores( IGxContext context )
      {
         foreach (KeyValuePair<string, string> setting in Config.Settings().Where(s => s.Key.StartsWith("Connection-")))
            ((GxContext)context).DataStores[setting.Key.Substring(11)] = new GxDataStore(setting.Value);
      }
   }
}

namespace GeneXus.Data.NTier {
   /// <summary>A procedure's cursor class: the data store, SQL and parameters of each cursor, and how a row fills its buffers.</summary>
   public interface IDataStoreHelper
   {
      string getDataStoreName( );
      string getSQL( int cursor );
      void setParameters( int cursor, IDbCommand stmt, Object[] parms );
      void getResults( int cursor, IDataReader rslt, Object[] buf );
   }

   public interface IDataStoreProvider
   {
      void execute( int cursor, Object[] parms );
      short getStatus( int cursor );
      void close( int cursor );
   }

   public class DataStoreProvider : IDataStoreProvider
   {
      private readonly IGxContext context;
      private readonly IDataStoreHelper helper;
      private readonly Object[][] buffers;
      private readonly Dictionary<int, IDataReader> readers = new Dictionary<int, IDataReader>();
      private readonly Dictionary<int, short> status = new Dictionary<int, short>();

      public DataStoreProvider( IGxContext context, IDataStoreHelper helper, Object[][] buffers )
      {
         this.context = context;
         this.helper = helper;
         this.buffers = buffers;
      }

      /// <summary>Opens the cursor and reads its first row into the buffers; status 101 when there is none.</summary>
      public void execute( int cursor, Object[] parms )
      {
         IDbConnection connection = context.GetDataStore(helper.getDataStoreName()).Connection;
         if (connection.State != ConnectionState.Open)
            connection.Open();
         IDbCommand stmt = connection.CreateCommand();
         stmt.CommandText = helper.getSQL(cursor);
         helper.setParameters(cursor, stmt, parms);
         readers[cursor] = stmt.ExecuteReader();
         status[cursor] = (short)(readers[cursor].Read() ? 0 : 101);
         if (status[cursor] == 0)
            helper.getResults(cursor, readers[cursor], buffers[cursor]);
      }

      public short getStatus( int cursor )
      {
         return status[cursor];
      }

      public void close( int cursor )
      {
         readers[cursor].Dispose();
         readers.Remove(cursor);
      }
   }
}

namespace GeneXus.Application {
   public interface IGxContext
   {
      IGxDataStore GetDataStore( string name );
      void SetDefaultTheme( string name );
      void SetSubmitInitialConfig( IGxContext context );
      LocalUtil localUtil { get; }
      void CloseConnections( );
      short Gx_err { get; set; }
   }

   public class GxContext : IGxContext
   {
      internal Dictionary<string, IGxDataStore> DataStores = new Dictionary<string, IGxDataStore>();

      public IGxDataStore GetDataStore( string name )
      {
         return DataStores.GetValueOrDefault(name);
      }

      /// <summary>Themes style web pages; a command-line program has none to style.</summary>
      public void SetDefaultTheme( string name )
      {
      }

      /// <summary>Takes the caller's data store settings, with connections of this context's own.</summary>
      public void SetSubmitInitialConfig( IGxContext context )
      {
         DataStores = ((GxContext)context).DataStores.ToDictionary(d => d.Key, d => (IGxDataStore)new GxDataStore(d.Value.Connection.ConnectionString));
      }

      public LocalUtil localUtil { get; } = new LocalUtil();

      public void CloseConnections( )
      {
         foreach (IGxDataStore dataStore in DataStores.Values)
            dataStore.Connection.Close();
      }

      public short Gx_err { get; set; }
   }
}

namespace GeneXus.Utils {
   public class LocalUtil
   {
      /// <summary>The date, or the empty date DateTime.MinValue when there is no such day.</summary>
      public DateTime YMDToD( int year, int month, int day )
      {
         try
         {
            return new DateTime(year, month, day);
         }
         catch (ArgumentOutOfRangeException)
         {
            return DateTime.MinValue;
         }
      }

      /// <summary>Day, month and two-digit year, the format that callers ask for with 2; blanks for the empty date.</summary>
      public string DToC( DateTime date, int dateFormat, string separator )
      {
         return date == DateTime.MinValue ? "  " + separator + "  " + separator + "  " : date.ToString("dd'" + separator + "'MM'" + separator + "'yy");
      }
   }

   public static class NumberUtil
   {
      /// <summary>The number at the start of the text; 0 when there is none.</summary>
      public static decimal Val( string text, string decimalSeparator )
      {
         Match number = Regex.Match(text, @"^\s*[-+]?(\d+(" + Regex.Escape(decimalSeparator) + @"\d*)?|" + Regex.Escape(decimalSeparator) + @"\d+)");
         return number.Success ? decimal.Parse(number.Value.Trim().Replace(decimalSeparator, "."), CultureInfo.InvariantCulture) : 0;
      }
   }

   public static class StringUtil
   {
      /// <summary>The value with the given decimals, right-aligned in length characters.</summary>
      public static string Str( decimal value, int length, int decimals )
      {
         return value.ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
      }
   }

   public static class GXUtil
   {
      public static void SaveToEventLog( string source, Exception exception )
      {
         Console.Error.WriteLine(source + ": " + exception.Message);
      }
   }
}

namespace GeneXus.Procedure {
   public abstract class GXProcedure
   {
      protected IGxContext context;
      protected bool IsMain;

      public abstract void initialize( );

      /// <summary>The end of a run; a command-line program has nothing left to release here.</summary>
      protected void exitApplication( )
      {
      }
   }
}

// Namespaces that the procedure imports but none of whose members it calls. A namespace reaches
// another assembly only through a type, so each holds an internal, unused one.
namespace GeneXus.Data.NTier.ADO { internal class Imported { } }
namespace GeneXus.Resources { internal class Imported { } }
namespace GeneXus.XML { internal class Imported { } }
namespace GeneXus.XML.Cryptography { internal class Imported { } }
namespace GeneXus.Http { internal class Imported { } }
