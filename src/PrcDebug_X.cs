/*
 * Writes one trace line to the console: the program name, then ": ", then the text; execute stores
 * both arguments in fields first, then runs initialize and executePrivate.
 */
using System;
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs {
   /// <summary>
   /// Writes one trace line, the program's name and the text, to standard output.
   /// </summary>
   public class prcdebug_x : GXProcedure
   {
      public prcdebug_x( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( string aP0_Pgmname ,
                           string aP1_Texto )
      {
         this.AV8Pgmname = aP0_Pgmname;
         this.AV9Texto = aP1_Texto;
         initialize();
         executePrivate();
      }

      private void executePrivate( )
      {
         // The line goes through Console.Out, so any writer set with Console.SetOut, as the tests
         // do, receives it.
         Console.WriteLine(AV8Pgmname+": "+AV9Texto);
         cleanup();
      }

      public void cleanup( )
      {
         exitApplication();
      }

      public override void initialize( )
      {
      }

      private string AV8Pgmname ;
      private string AV9Texto ;
   }

}
