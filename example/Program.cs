// Does the adapter's part and no more: parses the HL7 file named on the command line and hands the
// message to the component, as the adapter that loads it would.
using System;
using System.IO;
using IxviTra.Adapter.BizComponent.Base;
using IxviTra.Adapter.BizComponent.ORU;
using NHapi.Base.Parser;

try
{
    IBizComponent component = new BizComponent_ORU();
    component.DoProcess(new PipeParser().Parse(File.ReadAllText(args[0])));
    Console.WriteLine("processed " + args[0]);
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine("failed " + args[0] + ": " + ex.Message);
    return 1;
}
