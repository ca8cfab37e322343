/*
 * Runs agenera1cfe end to end against a temporary folder that holds a SQLite database, a fresh
 * self-signed certificate exported to PFX, and a settings file. xUnit builds a new instance for
 * each test, so the constructor sets all of this up and Dispose deletes it. Console output is
 * captured so the tests can check which trace steps appear and in what order. The cases cover a
 * command-line run, an unmatched or missing argument, a wrong certificate password, a run in the
 * caller's context, and a background submit.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Data;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using Xunit;

// One class, so that the tests, which share the console and the settings file name, run one at a time.
public class AGenera1CFETests : IDisposable
{
   readonly string dir = Directory.CreateTempSubdirectory().FullName;
   readonly StringWriter trace = new StringWriter();
   readonly X509Certificate2 cert;

   // A database made from src/FECab.sql with the invoice 1001 and another of the same company and day,
   // a certificate with the password "clave", and settings that point at both.
   public AGenera1CFETests()
   {
      // The certificate is valid from one day before to one day after the moment of creation, so
      // it holds while the test runs.
      using (RSA key = RSA.Create(2048))
         cert = new CertificateRequest("CN=CFE", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
      File.WriteAllBytes(Path.Combine(dir, "cfe.pfx"), cert.Export(X509ContentType.Pfx, "clave"));
      using (SqliteConnection db = new SqliteConnection("Data Source=" + Path.Combine(dir, "fe.db")))
      {
         db.Open();
         SqliteCommand cmd = db.CreateCommand();
         // The second row differs only in holding NULL in the last two columns; SignedCFE asserts
         // that no CFE file is written for it.
         cmd.CommandText = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FECab.sql")) + "INSERT INTO FECab VALUES (1, '2026-12-13', 1001, 0, 'P'), (1, '2026-12-13', 1000, NULL, NULL);";
         cmd.ExecuteNonQuery();
      }
      WriteSettings("clave");
      Console.SetOut(trace);
   }

   public void Dispose()
   {
      // Pooled SQLite connections can keep fe.db open, which would make deleting the folder fail.
      SqliteConnection.ClearAllPools();
      Directory.Delete(dir, true);
   }

   void WriteSettings(string clave)
   {
      Config.ConfigFileName = Path.Combine(dir, "test.config");
      // The Connection-Default key becomes the data store named "Default", because LoadDataStores
      // drops the 11-character "Connection-" prefix.
      File.WriteAllText(Config.ConfigFileName, $"<configuration><appSettings><add key=\"Connection-Default\" value=\"Data Source={dir}/fe.db\"/><add key=\"CFE_Certificado\" value=\"{dir}/cfe.pfx\"/><add key=\"CFE_Clave\" value=\"{clave}\"/><add key=\"CFE_Carpeta\" value=\"{dir}\"/></appSettings></configuration>");
   }

   /// <summary>
   /// Appends a \config: argument that names the settings file; the program's return value is its
   /// exit code.
   /// </summary>
   int Main(params string[] args) => agenera1cfe.Main(args.Append("\\config:" + Config.ConfigFileName).ToArray());

   // The CFE of invoice 1001, once its signature has checked against the certificate; no other CFE is written.
   XmlDocument SignedCFE()
   {
      Assert.Equal(new[] { "CFE_1_1001.xml" }, Directory.GetFiles(dir, "CFE_*").Select(Path.GetFileName));
      XmlDocument cfe = new XmlDocument { PreserveWhitespace = true };
      cfe.Load(Path.Combine(dir, "CFE_1_1001.xml"));
      SignedXml firma = new SignedXml(cfe);
      firma.LoadXml((XmlElement)cfe.GetElementsByTagName("Signature")[0]);
      // Passing true checks only the signature value and skips chain building, which a self-signed
      // certificate would not pass.
      Assert.True(firma.CheckSignature(cert, true));
      return cfe;
   }

   static long Count(IGxContext context)
   {
      IDbCommand cmd = context.GetDataStore("Default").Connection.CreateCommand();
      cmd.CommandText = "SELECT COUNT(*) FROM FECab";
      // SQLite returns COUNT as a 64-bit integer, hence the cast to long.
      return (long)cmd.ExecuteScalar();
   }

   [Fact]
   public void CommandLineGeneratesAndSignsTheMatchingInvoice()
   {
      Assert.Equal(0, Main("1", "1001", "13", "12", "2026"));
      Assert.Equal("2026-12-13", SignedCFE().SelectSingleNode("/CFE/FEFechaAlta").InnerText);
      // The padding in these strings follows Str's right alignment of the number to its length.
      string[] steps = { "EmpresaId:                  1", "FECabId:            1001", "Fecha: 13/12/26-", "dia-Mes-Año:   13-  12-2026", "antes de firmar", "despues de firmar", "finaliza" };
      int[] at = steps.Select(step => trace.ToString().IndexOf("AGenera1CFE: " + step)).ToArray();
      // If the first step is found and the positions are in ascending order, every later step is
      // also found and comes after it.
      Assert.True(at[0] >= 0 && at.SequenceEqual(at.Order()), trace.ToString());
   }

   [Theory]
   [InlineData("1", "1001", "14", "12", "2026")]
   [InlineData("1", "1001", "13", "12")]
   public void NoMatchOrMissingArgumentGeneratesNothing(params string[] args)
   {
      // A date with no matching invoice, or a missing year, still exits with 0 and reaches
      // "finaliza".
      Assert.Equal(0, Main(args));
      Assert.Empty(Directory.GetFiles(dir, "CFE_*"));
      Assert.Contains("finaliza", trace.ToString());
   }

   [Fact]
   public void FailureInsideTheSigningReturnsOne()
   {
      // With a wrong password the certificate load throws between the two signing traces.
      WriteSettings("otra");
      Assert.Equal(1, Main("1", "1001", "13", "12", "2026"));
      Assert.Contains("antes de firmar", trace.ToString());
      Assert.DoesNotContain("despues de firmar", trace.ToString());
   }

   [Fact]
   public void InCallersContextLeavesItsConnectionsOpen()
   {
      GxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      new agenera1cfe(context).executeCmdLine(new[] { "1", "1001", "13", "12", "2026" });
      SignedCFE();
      // Count would throw on a closed connection, so it succeeding shows the run left the caller's
      // connection open.
      Assert.Equal(2, Count(context));
   }

   [Fact]
   public void SubmitRunsInTheBackgroundInAContextOfItsOwn()
   {
      GxContext context = new GxContext();
      DataStoreUtil.LoadDataStores(context);
      // The caller opens its own connection because submit copies only the connection settings
      // into a context of its own.
      context.GetDataStore("Default").Connection.Open();
      long empresa = 1, cabecera = 1001;
      short dia = 13, mes = 12, anio = 2026;
      new agenera1cfe(context).executeSubmit(ref empresa, ref cabecera, ref dia, ref mes, ref anio);
      // Polls for up to 200 × 50 ms = 10 s until the background run writes "finaliza".
      for (int i = 0; i < 200 && !trace.ToString().Contains("finaliza"); i++)
         Thread.Sleep(50);
      SignedCFE();
      Assert.Equal(2, Count(context));
   }
}
