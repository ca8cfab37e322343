/*
 * Loads a PKCS#12 certificate from the path and password in the settings and builds a small CFE
 * XML from the company, invoice and date arguments. It signs the whole document with the
 * certificate's RSA private key, appends the Signature element under the root, and saves the
 * result in the configured folder. initialize must run before executePrivate because it creates
 * the XmlDocument, and execute keeps that order.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using GeneXus.Application;
using GeneXus.Configuration;
using GeneXus.Procedure;
namespace GeneXus.Programs {
   /// <summary>
   /// Builds the CFE of an invoice, signs it with the certificate of the settings CFE_Certificado
   /// and CFE_Clave (enveloped signature, the certificate in its KeyInfo) and saves it as
   /// CFE_EmpresaId_FECabId.xml in the folder CFE_Carpeta. A certificate that can't be loaded throws.
   /// </summary>
   public class prcgenerarcfe : GXProcedure
   {
      public prcgenerarcfe( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( long aP0_EmpresaId ,
                           DateTime aP1_FEFechaAlta ,
                           long aP2_FECabId )
      {
         this.AV8EmpresaId = aP0_EmpresaId;
         this.AV9FEFechaAlta = aP1_FEFechaAlta;
         this.AV10FECabId = aP2_FECabId;
         initialize();
         executePrivate();
      }

      private void executePrivate( )
      {
         // The certificate is loaded first, so a wrong path or password throws before any XML is
         // built or any file is written.
         AV11Certificado = X509CertificateLoader.LoadPkcs12FromFile( Config.GetValue("CFE_Certificado"), Config.GetValue("CFE_Clave"));
         AV12CFE.LoadXml( "<CFE><EmpresaId>"+AV8EmpresaId+"</EmpresaId><FECabId>"+AV10FECabId+"</FECabId><FEFechaAlta>"+AV9FEFechaAlta.ToString("yyyy-MM-dd")+"</FEFechaAlta></CFE>");
         SignedXml firma = new SignedXml( AV12CFE) {SigningKey = AV11Certificado.GetRSAPrivateKey()};
         // An empty URI makes the reference cover the whole document.
         Reference referencia = new Reference( "");
         // The Signature is appended inside the signed root below, so this transform leaves it out
         // of the digest; without it, verification would fail.
         referencia.AddTransform( new XmlDsigEnvelopedSignatureTransform());
         firma.AddReference( referencia);
         // Carrying the certificate in KeyInfo lets a reader find the signer's public key in the
         // file itself.
         firma.KeyInfo.AddClause( new KeyInfoX509Data( AV11Certificado));
         firma.ComputeSignature();
         // GetXml returns an element owned by another document, so it must be imported before it
         // can be appended.
         AV12CFE.DocumentElement.AppendChild( AV12CFE.ImportNode( firma.GetXml(), true));
         AV12CFE.Save( Path.Combine( Config.GetValue("CFE_Carpeta"), "CFE_"+AV8EmpresaId+"_"+AV10FECabId+".xml"));
         cleanup();
      }

      public void cleanup( )
      {
         exitApplication();
      }

      public override void initialize( )
      {
         // Keeping whitespace makes the saved text match what was digested; the tests load the
         // file the same way before checking it.
         AV12CFE = new XmlDocument() {PreserveWhitespace = true};
      }

      private long AV8EmpresaId ;
      private long AV10FECabId ;
      private DateTime AV9FEFechaAlta ;
      private X509Certificate2 AV11Certificado ;
      private XmlDocument AV12CFE ;
   }

}
