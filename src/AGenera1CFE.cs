/*
 * Runs, for one invoice header picked out by company, issue date and header id, the step that
 * generates its CFE, and writes debug traces before and after. The entry points (command line,
 * in-process, or a thread-pool submit) load five values into fields, then `initialize` builds the
 * cursor provider and `executePrivate` does the work. `executePrivate` builds a date from day,
 * month and year and opens cursor 0. For the first row it fetches, it calls `prcgenerarcfe` with
 * that row's key, then closes the cursor and calls `cleanup`. `agenera1cfe__default` supplies that
 * cursor's SQL, parameter binding and row reading.
 */
using System;
using System.Collections;
using System.Threading;
using System.Xml.Serialization;

using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using GeneXus.Utils;
using GeneXus.Resources;
using GeneXus.Procedure;
using GeneXus.XML ;
using GeneXus.XML.Cryptography;
using GeneXus.Http;
using System.Security;
using System.ServiceModel;
namespace GeneXus.Programs {
   public class agenera1cfe : GXProcedure
   {
      public static int Main(string[] args)
      {
         try
         {
            ArrayList parms = new ArrayList();
            foreach (String arg in args)
            {
               // An argument starting with the eight characters of the config prefix sets the
               // configuration file name and is left out of the positional parameters, so it can
               // appear anywhere in the list.
               if (arg.StartsWith("\\config:"))
                  Config.ConfigFileName = arg.Substring(8);
               else
                  parms.Add(arg);
            }
            args = (String[])parms.ToArray(typeof(String));
            // The parsed values are cast straight to long or short; a value outside the range of
            // the target type throws OverflowException, and Main returns 1.
            long aP0_EmpresaId = (long)(NumberUtil.Val( ((args.Length>0)?args[0]:""), "."));
            long aP1_FECabId = (long)(NumberUtil.Val( ((args.Length>1)?args[1]:""), "."));
            short aP2_dia = (short)(NumberUtil.Val( ((args.Length>2)?args[2]:""), "."));
            short aP3_mes = (short)(NumberUtil.Val( ((args.Length>3)?args[3]:""), "."));
            short aP4_anio = (short)(NumberUtil.Val( ((args.Length>4)?args[4]:""), "."));
            agenera1cfe pgm = new agenera1cfe ();
            pgm.execute(ref aP0_EmpresaId,ref aP1_FECabId,ref aP2_dia,ref aP3_mes,ref aP4_anio);
            return 0;
         }
         catch(Exception ex)
         {
            // Any failure, including a bad cast or a failure inside the procedure, is logged and
            // printed, and the process exits with code 1 instead of 0.
            GXUtil.SaveToEventLog("Design", ex);
            Console.WriteLine(ex.ToString());
            return 1;
         }
      }

      public void executeCmdLine( String[] args)
      {
         // Same parsing as `Main`, but with no config-prefix filtering and no exception handling,
         // so errors reach the caller.
         long aP0_EmpresaId = (long)(NumberUtil.Val( ((args.Length>0)?args[0]:""), "."));
         long aP1_FECabId = (long)(NumberUtil.Val( ((args.Length>1)?args[1]:""), "."));
         short aP2_dia = (short)(NumberUtil.Val( ((args.Length>2)?args[2]:""), "."));
         short aP3_mes = (short)(NumberUtil.Val( ((args.Length>3)?args[3]:""), "."));
         short aP4_anio = (short)(NumberUtil.Val( ((args.Length>4)?args[4]:""), "."));
         execute(ref aP0_EmpresaId,ref aP1_FECabId,ref aP2_dia,ref aP3_mes,ref aP4_anio);
      }

      public agenera1cfe( )
      {
         // A standalone instance owns a fresh context, and its data stores are loaded here.
         // `IsMain` true makes `cleanup` close that context's connections.
         context = new GxContext( );
         DataStoreUtil.LoadDataStores( context);
         dsCouldAPP = context.GetDataStore("CouldAPP") ;
         dsDefault = context.GetDataStore("Default") ;
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      public agenera1cfe( IGxContext context )
      {
         // This instance shares the caller's context. `IsMain` false leaves the connections open
         // for the caller when `cleanup` runs.
         this.context = context;
         IsMain = false;
         dsCouldAPP = context.GetDataStore("CouldAPP") ;
         dsDefault = context.GetDataStore("Default") ;
      }

      public void release( )
      {
      }

      public void execute( ref long aP0_EmpresaId ,
                           ref long aP1_FECabId ,
                           ref short aP2_dia ,
                           ref short aP3_mes ,
                           ref short aP4_anio )
      {
         this.AV8EmpresaId = aP0_EmpresaId;
         this.AV17FECabId = aP1_FECabId;
         this.AV18dia = aP2_dia;
         this.AV19mes = aP3_mes;
         this.AV20anio = aP4_anio;
         // `initialize` must run before `executePrivate`, because it creates `pr_default` and the
         // row buffers that the cursor writes into.
         initialize();
         executePrivate();
         // `executePrivate` assigns none of these five fields, so the ref parameters come back
         // with the values that were passed in.
         aP0_EmpresaId=this.AV8EmpresaId;
         aP1_FECabId=this.AV17FECabId;
         aP2_dia=this.AV18dia;
         aP3_mes=this.AV19mes;
         aP4_anio=this.AV20anio;
      }

      public short executeUdp( ref long aP0_EmpresaId ,
                               ref long aP1_FECabId ,
                               ref short aP2_dia ,
                               ref short aP3_mes )
      {
         this.AV8EmpresaId = aP0_EmpresaId;
         this.AV17FECabId = aP1_FECabId;
         this.AV18dia = aP2_dia;
         this.AV19mes = aP3_mes;
         // There is no fourth ref parameter here, so this reads the private field aP4_anio. That
         // field is set only at the end of this method, after this read, and the year returned to
         // the caller comes from it.
         this.AV20anio = aP4_anio;
         initialize();
         executePrivate();
         aP0_EmpresaId=this.AV8EmpresaId;
         aP1_FECabId=this.AV17FECabId;
         aP2_dia=this.AV18dia;
         aP3_mes=this.AV19mes;
         aP4_anio=this.AV20anio;
         return AV20anio ;
      }

      public void executeSubmit( ref long aP0_EmpresaId ,
                                 ref long aP1_FECabId ,
                                 ref short aP2_dia ,
                                 ref short aP3_mes ,
                                 ref short aP4_anio )
      {
         // A separate instance does the work, so its fields and its own context are independent of
         // this one.
         agenera1cfe objagenera1cfe;
         objagenera1cfe = new agenera1cfe();
         objagenera1cfe.AV8EmpresaId = aP0_EmpresaId;
         objagenera1cfe.AV17FECabId = aP1_FECabId;
         objagenera1cfe.AV18dia = aP2_dia;
         objagenera1cfe.AV19mes = aP3_mes;
         objagenera1cfe.AV20anio = aP4_anio;
         // Hands the caller's context to the new instance's context before it is initialized and
         // queued.
         objagenera1cfe.context.SetSubmitInitialConfig(context);
         objagenera1cfe.initialize();
         // Queued on the thread pool and not awaited. The ref parameters below are written back at
         // once from this instance's fields, not from the queued object.
         ThreadPool.QueueUserWorkItem( new WaitCallback( executePrivateCatch), objagenera1cfe);
         aP0_EmpresaId=this.AV8EmpresaId;
         aP1_FECabId=this.AV17FECabId;
         aP2_dia=this.AV18dia;
         aP3_mes=this.AV19mes;
         aP4_anio=this.AV20anio;
      }

      private void executePrivateCatch( object stateInfo )
      {
         // Exceptions are caught and logged here because an unhandled exception on a thread-pool
         // thread would end the process.
         try
         {
            ((agenera1cfe)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog("Design", e);
            Console.WriteLine(e.ToString());
         }
      }

      private void executePrivate( )
      {
         // Combines the year, month and day fields into the date that the query matches against
         // FEFechaAlta.
         AV21FEFechaAlta = context.localUtil.YMDToD( AV20anio, AV19mes, AV18dia);
         // `AV24Pgmname`, set in `initialize`, tags every debug line with the procedure name.
         new prcdebug_x(context ).execute(  AV24Pgmname,  "EmpresaId: "+StringUtil.Str( (decimal)(AV8EmpresaId), 18, 0)) ;
         new prcdebug_x(context ).execute(  AV24Pgmname,  "FECabId: "+StringUtil.Str( (decimal)(AV17FECabId), 15, 0)) ;
         new prcdebug_x(context ).execute(  AV24Pgmname,  "Fecha: "+context.localUtil.DToC( AV21FEFechaAlta, 2, "/")+"-") ;
         new prcdebug_x(context ).execute(  AV24Pgmname,  "dia-Mes-Año: "+StringUtil.Str( (decimal)(AV18dia), 4, 0)+"-"+StringUtil.Str( (decimal)(AV19mes), 4, 0)+"-"+StringUtil.Str( (decimal)(AV20anio), 4, 0)) ;
         /* Using cursor P00CB2 */
         pr_default.execute(0, new Object[] {AV8EmpresaId, AV21FEFechaAlta, AV17FECabId});
         // The loop continues while the cursor status is not 101. The unconditional break after
         // the first row means `prcgenerarcfe` runs at most once per call.
         while ( (pr_default.getStatus(0) != 101) )
         {
            // Index 0 of each buffer holds the current row, filled by `getResults` in the column
            // order given by the SQL.
            A2FEFechaAlta = P00CB2_A2FEFechaAlta[0];
            A3FECabId = P00CB2_A3FECabId[0];
            A310FEFacturaEsExterna = P00CB2_A310FEFacturaEsExterna[0];
            n310FEFacturaEsExterna = P00CB2_n310FEFacturaEsExterna[0];
            A103FECabEstadoFactura = P00CB2_A103FECabEstadoFactura[0];
            n103FECabEstadoFactura = P00CB2_n103FECabEstadoFactura[0];
            A1EmpresaId = P00CB2_A1EmpresaId[0];
            new prcdebug_x(context ).execute(  AV24Pgmname,  "antes de firmar: "+StringUtil.Str( (decimal)(AV18dia), 4, 0)+"-"+StringUtil.Str( (decimal)(AV19mes), 4, 0)+"-"+StringUtil.Str( (decimal)(AV20anio), 4, 0)) ;
            new prcgenerarcfe(context ).execute(  A1EmpresaId,  A2FEFechaAlta,  A3FECabId) ;
            new prcdebug_x(context ).execute(  AV24Pgmname,  "despues de firmar: "+StringUtil.Str( (decimal)(AV18dia), 4, 0)+"-"+StringUtil.Str( (decimal)(AV19mes), 4, 0)+"-"+StringUtil.Str( (decimal)(AV20anio), 4, 0)) ;
            /* Exiting from a For First loop. */
            if (true) break;
         }
         // The cursor is closed after the loop whether or not any row matched. When none matched,
         // only the start and end debug lines are written.
         pr_default.close(0);
         new prcdebug_x(context ).execute(  AV24Pgmname,  "finaliza: "+StringUtil.Str( (decimal)(AV18dia), 4, 0)+"-"+StringUtil.Str( (decimal)(AV19mes), 4, 0)+"-"+StringUtil.Str( (decimal)(AV20anio), 4, 0)) ;
         // `cleanup` runs here, at the end of the work, so the `execute` caller does not need to
         // call it.
         cleanup();
      }

      public void cleanup( )
      {
         CloseOpenCursors();
         // Connections are closed only when this instance created its own context, so a shared
         // context stays usable by its owner.
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      public override void initialize( )
      {
         // Resets all working state, so each call starts from the same empty values and does not
         // reuse earlier results.
         AV21FEFechaAlta = DateTime.MinValue;
         AV24Pgmname = "";
         scmdbuf = "";
         P00CB2_A2FEFechaAlta = new DateTime[] {DateTime.MinValue} ;
         P00CB2_A3FECabId = new long[1] ;
         P00CB2_A310FEFacturaEsExterna = new short[1] ;
         P00CB2_n310FEFacturaEsExterna = new bool[] {false} ;
         P00CB2_A103FECabEstadoFactura = new string[] {""} ;
         P00CB2_n103FECabEstadoFactura = new bool[] {false} ;
         P00CB2_A1EmpresaId = new long[1] ;
         A2FEFechaAlta = DateTime.MinValue;
         A103FECabEstadoFactura = "";
         // Registers the seven single-element arrays as cursor 0's output buffers. Their order
         // must match the buffer indexes used in `getResults`: date, header id, external flag, its
         // null flag, state, its null flag, company.
         pr_default = new DataStoreProvider(context, new agenera1cfe__default(),
            new Object[][] {
                new Object[] {
               P00CB2_A2FEFechaAlta, P00CB2_A3FECabId, P00CB2_A310FEFacturaEsExterna, P00CB2_n310FEFacturaEsExterna, P00CB2_A103FECabEstadoFactura, P00CB2_n103FECabEstadoFactura, P00CB2_A1EmpresaId
               }
            }
         );
         /* GeneXus formulas */
         AV24Pgmname = "AGenera1CFE";
         // Resets the context error code before the procedure body runs.
         context.Gx_err = 0;
      }

      private short AV18dia ;
      private short AV19mes ;
      private short AV20anio ;
      private short A310FEFacturaEsExterna ;
      private long AV8EmpresaId ;
      private long AV17FECabId ;
      private long A3FECabId ;
      private long A1EmpresaId ;
      private string AV24Pgmname ;
      private string scmdbuf ;
      private string A103FECabEstadoFactura ;
      private DateTime AV21FEFechaAlta ;
      private DateTime A2FEFechaAlta ;
      private bool n310FEFacturaEsExterna ;
      private bool n103FECabEstadoFactura ;
      private IGxDataStore dsCouldAPP ;
      private IGxDataStore dsDefault ;
      /// <summary>
      /// These private fields are separate from the same-named ref parameters of the public
      /// methods.
      /// </summary>
      private long aP0_EmpresaId ;
      private long aP1_FECabId ;
      private short aP2_dia ;
      private short aP3_mes ;
      private short aP4_anio ;
      private IDataStoreProvider pr_default ;
      /// <summary>
      /// Per-row fetch buffers. The n-prefixed arrays record whether the matching nullable column
      /// was NULL.
      /// </summary>
      private DateTime[] P00CB2_A2FEFechaAlta ;
      private long[] P00CB2_A3FECabId ;
      private short[] P00CB2_A310FEFacturaEsExterna ;
      private bool[] P00CB2_n310FEFacturaEsExterna ;
      private string[] P00CB2_A103FECabEstadoFactura ;
      private bool[] P00CB2_n103FECabEstadoFactura ;
      private long[] P00CB2_A1EmpresaId ;
   }


   public class agenera1cfe__default : IDataStoreHelper
   {
      public string getDataStoreName( )
      {
         // Must match the data store name that the constructors look up as `dsDefault`.
         return "Default";
      }

      public string getSQL( int cursor )
      {
         // Only one cursor exists, so the cursor index is ignored. The WHERE clause pins every
         // ORDER BY column, so the rows it returns all share the same key values.
         return "SELECT FEFechaAlta, FECabId, FEFacturaEsExterna, FECabEstadoFactura, EmpresaId FROM FECab WHERE EmpresaId = @AV8EmpresaId and FEFechaAlta = @AV21FEFechaAlta and FECabId = @AV17FECabId ORDER BY EmpresaId, FEFechaAlta, FECabId" ;
      }

      /// <summary>
      /// Binds the company, the date (stored as yyyy-MM-dd text) and the header id of P00CB2.
      /// </summary>
      public void setParameters( int cursor ,
                                 System.Data.IDbCommand stmt ,
                                 Object[] parms )
      {
         String[] names = new String[] {"@AV8EmpresaId", "@AV21FEFechaAlta", "@AV17FECabId"} ;
         // The order of `parms` follows the array passed in `executePrivate`: company, date,
         // header id. Index 1 must be a DateTime, or the cast throws.
         Object[] values = new Object[] {parms[0], ((DateTime)parms[1]).ToString("yyyy-MM-dd"), parms[2]} ;
         // Each name matches an @ placeholder in `getSQL`, and one parameter is added per name.
         for ( int i = 0 ; i < names.Length ; i++ )
         {
            System.Data.IDbDataParameter prm = stmt.CreateParameter();
            prm.ParameterName = names[i];
            prm.Value = values[i];
            stmt.Parameters.Add(prm);
         }
      }

      /// <summary>
      /// Reads the current row into the buffers registered in `initialize`, using the SELECT column
      /// positions 0 to 4.
      /// </summary>
      public void getResults( int cursor ,
                              System.Data.IDataReader rslt ,
                              Object[] buf )
      {
         ((DateTime[]) buf[0])[0] = rslt.GetDateTime(0) ;
         ((long[]) buf[1])[0] = rslt.GetInt64(1) ;
         ((bool[]) buf[3])[0] = rslt.IsDBNull(2) ;
         ((short[]) buf[2])[0] = (((bool[]) buf[3])[0] ? (short)0 : rslt.GetInt16(2)) ;
         ((bool[]) buf[5])[0] = rslt.IsDBNull(3) ;
         ((string[]) buf[4])[0] = (((bool[]) buf[5])[0] ? "" : rslt.GetString(3)) ;
         ((long[]) buf[6])[0] = rslt.GetInt64(4) ;
      }

   }

}
