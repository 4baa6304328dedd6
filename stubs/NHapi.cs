// Stand-in for nHapi (not served here): the HL7 v2.4 ORU^R01 members that the component reads,
// and a pipe parser for real HL7 v2 text. As in nHapi, a repetition that is not there is empty.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using NHapi.Base.Model;
using NHapi.Base.Parser;
using NHapi.Model.V24.Datatype;
using NHapi.Model.V24.Group;
using NHapi.Model.V24.Message;
using NHapi.Model.V24.Segment;

namespace NHapi.Base.Model
{
    public interface IMessage { }

    public interface IType { }

    public abstract class AbstractPrimitive : IType
    {
        public string Value { get; set; }

        public override string ToString() => Value;
    }

    public class Varies
    {
        public IType Data { get; set; }
    }

    /// <summary>A segment kept as its fields' text; values are split and unescaped when read.</summary>
    public abstract class AbstractSegment
    {
        private readonly string[] fields;

        protected AbstractSegment(string text) { fields = text.Split('|'); }

        /// <summary>Component comp of a repetition, or the whole repetition when comp is -1; null when empty.</summary>
        protected string Get(int field, int rep, int comp)
        {
            string[] reps = field < fields.Length ? fields[field].Split('~') : new string[0];
            string value = rep < reps.Length ? reps[rep] : "";
            if (comp >= 0)
            {
                string[] comps = value.Split('^');
                value = comp < comps.Length ? comps[comp] : "";
            }
            // Escapes are decoded with the fixed delimiters | ^ & ~ \ here, not with the encoding
            // characters in MSH-2, which nHapi uses.
            return value.Length == 0 ? null : PipeParser.Unescape(value);
        }
    }
}

namespace NHapi.Model.V24.Datatype
{
    public class ID : AbstractPrimitive { }

    public class IS : AbstractPrimitive { }

    public class ST : AbstractPrimitive { }

    public class EI
    {
        public ST EntityIdentifier { get; set; }
    }
}

namespace NHapi.Model.V24.Segment
{
    public class ORC : AbstractSegment
    {
        public ORC(string text) : base(text) { }

        public ID OrderControl => new ID { Value = Get(1, 0, 0) };

        public EI PlacerOrderNumber => new EI { EntityIdentifier = new ST { Value = Get(2, 0, 0) } };

        public ID OrderStatus => new ID { Value = Get(5, 0, 0) };
    }

    public class OBX : AbstractSegment
    {
        public OBX(string text) : base(text) { }

        /// <summary>
        /// OBX-5 is always read here as ST, whatever the value type in OBX-2 says; nHapi types the
        /// Varies by OBX-2.
        /// </summary>
        public Varies GetObservationValue(int rep) => new Varies { Data = new ST { Value = Get(5, rep, -1) } };

        public IS GetAbnormalFlags(int rep) => new IS { Value = Get(8, rep, 0) };
    }
}

namespace NHapi.Model.V24.Group
{
    public class ORU_R01_PATIENT_RESULT
    {
        internal readonly List<ORU_R01_ORDER_OBSERVATION> Orders = new List<ORU_R01_ORDER_OBSERVATION>();

        public ORU_R01_ORDER_OBSERVATION GetORDER_OBSERVATION(int rep) => PipeParser.At(Orders, rep);
    }

    public class ORU_R01_ORDER_OBSERVATION
    {
        internal readonly List<ORU_R01_OBSERVATION> Observations = new List<ORU_R01_OBSERVATION>();
        internal bool HasOBR;

        public ORC ORC { get; internal set; } = new ORC("ORC");

        public int OBSERVATIONRepetitionsUsed => Observations.Count;

        public ORU_R01_OBSERVATION GetOBSERVATION(int rep) => PipeParser.At(Observations, rep);
    }

    public class ORU_R01_OBSERVATION
    {
        public OBX OBX { get; internal set; } = new OBX("OBX");
    }
}

namespace NHapi.Model.V24.Message
{
    public class ORU_R01 : IMessage
    {
        internal readonly List<ORU_R01_PATIENT_RESULT> Results = new List<ORU_R01_PATIENT_RESULT>();

        public ORU_R01_PATIENT_RESULT GetPATIENT_RESULT(int rep) => PipeParser.At(Results, rep);
    }
}

namespace NHapi.Base.Parser
{
    public class PipeParser
    {
        /// <summary>Reads ORU^R01 text: segments split on CR or LF, fields on |, repetitions on ~, components on ^.</summary>
        public IMessage Parse(string message)
        {
            string[] segments = message.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            string[] msh = segments.Length > 0 ? segments[0].Split('|') : new string[0];
            // Only ORU^R01 is accepted, and it is always read into the v2.4 classes whatever
            // MSH-12 says; nHapi's PipeParser picks the model from the message type and version.
            if (msh.Length < 9 || msh[0] != "MSH")
                throw new ArgumentException("Not HL7 v2 text: the first segment must be MSH");
            if (!msh[8].StartsWith("ORU^R01"))
                throw new NotSupportedException("Unsupported message type " + msh[8]);
            ORU_R01 msg = new ORU_R01();
            ORU_R01_PATIENT_RESULT result = null;
            ORU_R01_ORDER_OBSERVATION order = null;
            foreach (string segment in segments)
            {
                switch (segment.Split('|')[0])
                {
                    case "PID":
                        msg.Results.Add(result = new ORU_R01_PATIENT_RESULT());
                        order = null;
                        break;
                    case "ORC":
                        order = NewOrder(msg, ref result);
                        order.ORC = new ORC(segment);
                        break;
                    case "OBR":
                        if (order == null || order.HasOBR) order = NewOrder(msg, ref result);
                        order.HasOBR = true;
                        break;
                    case "OBX":
                        if (order == null) order = NewOrder(msg, ref result);
                        order.Observations.Add(new ORU_R01_OBSERVATION { OBX = new OBX(segment) });
                        break;
                }
            }
            return msg;
        }

        private static ORU_R01_ORDER_OBSERVATION NewOrder(ORU_R01 msg, ref ORU_R01_PATIENT_RESULT result)
        {
            if (result == null) msg.Results.Add(result = new ORU_R01_PATIENT_RESULT());
            ORU_R01_ORDER_OBSERVATION order = new ORU_R01_ORDER_OBSERVATION();
            result.Orders.Add(order);
            return order;
        }

        /// <summary>
        /// A missing repetition gives a new object that is not added to the list; nHapi adds one
        /// when rep equals the count and throws when rep is beyond it.
        /// </summary>
        internal static T At<T>(List<T> list, int rep) where T : new() => rep < list.Count ? list[rep] : new T();

        /// <summary>Decodes the escapes \F\ \S\ \T\ \R\ \E\ and the line break \.br\.</summary>
        internal static string Unescape(string value) =>
            Regex.Replace(value, @"\\(F|S|T|R|E|\.br)\\", m => m.Groups[1].Value switch
            {
                "F" => "|",
                "S" => "^",
                "T" => "&",
                "R" => "~",
                "E" => "\\",
                _ => "\n"
            });
    }
}
