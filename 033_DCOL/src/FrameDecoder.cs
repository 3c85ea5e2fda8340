/*
 * Decodes one received buffer into a typed frame object. The constructor reads a leading tag byte,
 * picks one of three builders by that tag, and stores the result in Frame. Each builder reads
 * fields from the same buffer in statement order, so the order of the accessor calls is the wire
 * layout. The nested classes are plain property bags that hold the decoded values. Exceptions
 * raised while decoding are logged and swallowed, so callers learn of a failed or unknown frame
 * only by finding Frame null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Brimeto.Logging;
using Brimeto.PacificBay.Core.Framing;

internal sealed partial class FrameDecoder : DcolReceivedDataBase
{
    /// <summary>
    /// The base constructor runs before the try block, so anything it throws is not caught here;
    /// only the tag read and the builders are guarded. FrameType.GNSSReceiverHealthStatus2 is
    /// passed to the base whatever tag the buffer carries.
    /// </summary>
    public FrameDecoder(FrameBuffer frame) : base(frame, FrameType.GNSSReceiverHealthStatus2)
    {
        try
        {
            // The tag is the first value read from the buffer and decides how every later value is
            // read; it starts at 0, which matches no FrameTypeId member.
            byte type = 0;
            FrameAccessor.GetValue(frame, out type);

            // The byte is cast to the enum as it stands: a tag of 4 selects the standard builder,
            // 7 the control builder and 11 the sensor builder, and any other value, say 5, matches
            // no case and leaves Frame null.
            switch ((FrameTypeId)type)
            {
                case FrameTypeId.Standard:
                    this.Frame = CreateStandardFrame(frame);
                    break;
                case FrameTypeId.Control:
                    this.Frame = CreateRtcDetail(frame);
                    break;
                case FrameTypeId.Sensor:
                    this.Frame = CreateRtcItrfEpoch(frame);
                    break;
            }

            // A builder returns null after logging its own exception, so the timestamp is copied
            // from the buffer only when a frame was actually built.
            if (this.Frame != null)
                SetTimestamp(frame.Timestamp);
        }
        catch (Exception ex)
        {
            // Errors end here instead of propagating, so construction completes; Frame is then
            // null, or keeps the built frame if the exception came from SetTimestamp.
            Log.Instance(this).Error(ex.Message, ex);
        }
    }

    /// <summary>
    /// Null when the tag is unknown or decoding failed; the private setter means only the
    /// constructor fills it.
    /// </summary>
    public IFrame Frame { get; private set; }

    /// <summary>
    /// Reads a header of twelve fields, then ValueCount samples, then a payload whose layout is
    /// chosen by PayloadKind; returns the frame, or null after logging a failure.
    /// </summary>
    private IFrame CreateStandardFrame(FrameBuffer frame)
    {
        try
        {
            StandardFrame s = new StandardFrame();
            // Kind is set from a constant for this builder, not from the tag byte the constructor
            // read.
            s.Kind = FrameTypeId.Standard;
            // PayloadKind is read first but used only after the samples, because the payload
            // follows them in the buffer.
            s.PayloadKind = FrameAccessor.GetValue(frame);
            s.Quality = FrameAccessor.GetValue(frame);
            s.Status = FrameAccessor.GetValue(frame);
            s.Priority = FrameAccessor.GetValue(frame);
            s.Version = FrameAccessor.GetValue(frame);
            s.Mode = FrameAccessor.GetValue(frame);
            s.ValueCount = FrameAccessor.GetValue(frame);
            // The sequence number is the only header field read as a 32-bit integer; every other
            // header field uses the single-value read.
            s.SequenceNumber = FrameAccessor.GetInt32Value(frame);
            s.Address = FrameAccessor.GetValue(frame);
            s.Source = FrameAccessor.GetValue(frame);
            s.Destination = FrameAccessor.GetValue(frame);
            s.Parity = FrameAccessor.GetValue(frame);

            // ValueCount is a byte, so this loop reads between 0 and 255 samples; with ValueCount
            // 3, three values are read and the payload starts right after the third. A count of 0
            // yields an empty collection, not null.
            List<short> samples = new List<short>();
            for (int i = 0; i < s.ValueCount; i++)
            {
                // Each sample uses the same single-value read as the header bytes and is stored as
                // a short, rather than being read with GetInt16Value.
                samples.Add(FrameAccessor.GetValue(frame));
            }
            // Wrapping the list keeps Samples from being changed through the frame; the local list
            // itself is not exposed.
            s.Samples = new ReadOnlyCollection<short>(samples);

            // Each tag reads a different number and width of fields, so decoding the payload
            // depends on PayloadKind having been read correctly.
            switch ((StandardFrame.PayloadTag)s.PayloadKind)
            {
                case StandardFrame.PayloadTag.Simple:
                    StandardFrame.SimplePayload simple = new StandardFrame.SimplePayload();
                    simple.Value = FrameAccessor.GetValue(frame);
                    s.Payload = simple;
                    break;
                case StandardFrame.PayloadTag.Flag:
                    StandardFrame.FlagPayload flag = new StandardFrame.FlagPayload();
                    flag.Flag = FrameAccessor.GetValue(frame);
                    s.Payload = flag;
                    break;
                case StandardFrame.PayloadTag.Short:
                    StandardFrame.ShortPayload shortPayload = new StandardFrame.ShortPayload();
                    shortPayload.Code = FrameAccessor.GetValue(frame);
                    // Offset is read with the 16-bit accessor, unlike Code just before it.
                    shortPayload.Offset = FrameAccessor.GetInt16Value(frame);
                    s.Payload = shortPayload;
                    break;
                case StandardFrame.PayloadTag.Quad:
                    StandardFrame.QuadPayload quad = new StandardFrame.QuadPayload();
                    quad.ChannelA = FrameAccessor.GetValue(frame);
                    quad.ChannelB = FrameAccessor.GetValue(frame);
                    quad.ChannelC = FrameAccessor.GetValue(frame);
                    quad.ChannelD = FrameAccessor.GetValue(frame);
                    s.Payload = quad;
                    break;
                case StandardFrame.PayloadTag.Track:
                    StandardFrame.TrackPayload track = new StandardFrame.TrackPayload();
                    track.Kind = FrameAccessor.GetValue(frame);
                    track.Grade = FrameAccessor.GetValue(frame);
                    track.Category = FrameAccessor.GetValue(frame);
                    track.Status = FrameAccessor.GetValue(frame);
                    track.Index = FrameAccessor.GetInt16Value(frame);
                    // Latitude, longitude and altitude are read as doubles between the 16-bit
                    // index and the 16-bit heading; swapping any of these reads misaligns every
                    // later field.
                    track.Latitude = FrameAccessor.GetDoubleValue(frame);
                    track.Longitude = FrameAccessor.GetDoubleValue(frame);
                    track.Altitude = FrameAccessor.GetDoubleValue(frame);
                    track.Heading = FrameAccessor.GetInt16Value(frame);
                    track.Speed = FrameAccessor.GetInt16Value(frame);
                    track.Satellites = FrameAccessor.GetInt16Value(frame);
                    track.Fix = FrameAccessor.GetValue(frame);
                    s.Payload = track;
                    break;
                case StandardFrame.PayloadTag.Position:
                    StandardFrame.PositionPayload position = new StandardFrame.PositionPayload();
                    position.Zone = FrameAccessor.GetValue(frame);
                    position.Band = FrameAccessor.GetValue(frame);
                    position.Tier = FrameAccessor.GetValue(frame);
                    position.X = FrameAccessor.GetDoubleValue(frame);
                    position.Y = FrameAccessor.GetDoubleValue(frame);
                    position.Z = FrameAccessor.GetDoubleValue(frame);
                    s.Payload = position;
                    break;
                // An unrecognised PayloadKind, such as 6, reads nothing more and leaves Payload
                // null while the frame is still returned.
                default:
                    break;
            }
            return s;
        }
        catch (Exception ex)
        {
            // A failure at any field discards the partly filled frame, and the method falls
            // through to return null.
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// Decodes a Control frame in the order Command, Argument, Gain, Threshold, Duration, using
    /// byte, byte, 16-bit, 16-bit and 32-bit reads; logs and returns null on failure.
    /// </summary>
    private IFrame CreateRtcDetail(FrameBuffer frame)
    {
        try
        {
            RtcDetailMessage info = new RtcDetailMessage();
            info.Kind = FrameTypeId.Control;
            // Command is the first value after the tag byte the constructor read.
            info.Command = FrameAccessor.GetValue(frame);
            info.Argument = FrameAccessor.GetValue(frame);
            info.Gain = FrameAccessor.GetInt16Value(frame);
            info.Threshold = FrameAccessor.GetInt16Value(frame);
            info.Duration = FrameAccessor.GetInt32Value(frame);
            return info;
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// Decodes a Sensor frame in the wire order FrameFlag, Epoch, TectonicPlate, VelocityX, VelocityY,
    /// VelocityZ.
    /// It logs and returns null on failure.
    /// </summary>
    private IFrame CreateRtcItrfEpoch(FrameBuffer frame)
    {
        try
        {
            RtcItrfEpochMessage info = new RtcItrfEpochMessage();
            info.Kind = FrameTypeId.Sensor;
            // FrameFlag is the first value after the tag byte the constructor read.
            info.FrameFlag = FrameAccessor.GetValue(frame);
            // The epoch is 16 bits wide, as the ITRF epoch command sends it.
            info.Epoch = FrameAccessor.GetInt16Value(frame);
            info.TectonicPlate = FrameAccessor.GetValue(frame);
            info.VelocityX = FrameAccessor.GetDoubleValue(frame);
            info.VelocityY = FrameAccessor.GetDoubleValue(frame);
            info.VelocityZ = FrameAccessor.GetDoubleValue(frame);
            return info;
        }
        catch (Exception ex)
        {
            Log.Instance(this).Error(ex.Message, ex);
        }
        return null;
    }

    /// <summary>
    /// These numbers are the tag bytes the constructor compares against; changing one changes which
    /// wire tag selects a builder.
    /// </summary>
    public enum FrameTypeId : int
    {
        Standard = 4,
        Control = 7,
        Sensor = 11,
    }

    /// <summary>
    /// Only Kind is shared, so consumers check Kind or the concrete type to reach the decoded
    /// fields.
    /// </summary>
    public interface IFrame
    {
        FrameTypeId Kind { get; }
    }

    public partial class FrameBase : IFrame
    {
        /// <summary>
        /// Each builder sets this to the constant for its frame class; left unset, it stays 0,
        /// which is no FrameTypeId member.
        /// </summary>
        private FrameTypeId kind;

        /// <summary>
        /// The public setter lets builders assign Kind after construction, while the interface
        /// exposes only the getter.
        /// </summary>
        public FrameTypeId Kind { get { return this.kind; } set { this.kind = value; } }
    }

    public partial class StandardFrame : FrameBase
    {
        /// <summary>
        /// Values 0 to 5 are the PayloadKind bytes that select a payload layout in
        /// CreateStandardFrame.
        /// </summary>
        public enum PayloadTag : int
        {
            Simple = 0,
            Flag = 1,
            Short = 2,
            Quad = 3,
            Track = 4,
            Position = 5,
        }

        /// <summary>
        /// PayloadKind is kept as the raw byte, so a value outside PayloadTag is still stored here
        /// even though no payload was decoded for it.
        /// </summary>
        private byte payloadKind;
        private byte quality;
        private byte status;
        private byte priority;
        private byte version;
        private byte mode;
        /// <summary>
        /// After decoding this also equals the number of entries in Samples, since the builder
        /// reads exactly that many.
        /// </summary>
        private byte valueCount;
        private int sequenceNumber;
        private byte address;
        private byte source;
        private byte destination;
        private byte parity;
        private ReadOnlyCollection<short> samples;
        /// <summary>
        /// Null when PayloadKind matched no PayloadTag; otherwise one of the nested payload
        /// classes, which callers pick out by PayloadKind.
        /// </summary>
        private PayloadBase payload;

        public byte PayloadKind { get { return this.payloadKind; } set { this.payloadKind = value; } }
        public byte Quality { get { return this.quality; } set { this.quality = value; } }
        public byte Status { get { return this.status; } set { this.status = value; } }
        public byte Priority { get { return this.priority; } set { this.priority = value; } }
        public byte Version { get { return this.version; } set { this.version = value; } }
        public byte Mode { get { return this.mode; } set { this.mode = value; } }
        public byte ValueCount { get { return this.valueCount; } set { this.valueCount = value; } }
        public int SequenceNumber { get { return this.sequenceNumber; } set { this.sequenceNumber = value; } }
        public byte Address { get { return this.address; } set { this.address = value; } }
        public byte Source { get { return this.source; } set { this.source = value; } }
        public byte Destination { get { return this.destination; } set { this.destination = value; } }
        public byte Parity { get { return this.parity; } set { this.parity = value; } }
        public ReadOnlyCollection<short> Samples { get { return this.samples; } set { this.samples = value; } }
        public PayloadBase Payload { get { return this.payload; } set { this.payload = value; } }

        /// <summary>
        /// Each nested payload class holds the fields that one PayloadTag case reads, declared in
        /// the same order they are read.
        /// </summary>
        public class SimplePayload : PayloadBase
        {
            private byte value;

            public byte Value { get { return this.value; } set { this.value = value; } }
        }

        public class FlagPayload : PayloadBase
        {
            private byte flag;

            public byte Flag { get { return this.flag; } set { this.flag = value; } }
        }

        public class ShortPayload : PayloadBase
        {
            private byte code;
            private short offset;

            public byte Code { get { return this.code; } set { this.code = value; } }
            public short Offset { get { return this.offset; } set { this.offset = value; } }
        }

        public class QuadPayload : PayloadBase
        {
            private byte channelA;
            private byte channelB;
            private byte channelC;
            private byte channelD;

            public byte ChannelA { get { return this.channelA; } set { this.channelA = value; } }
            public byte ChannelB { get { return this.channelB; } set { this.channelB = value; } }
            public byte ChannelC { get { return this.channelC; } set { this.channelC = value; } }
            public byte ChannelD { get { return this.channelD; } set { this.channelD = value; } }
        }

        /// <summary>
        /// Twelve fields mixing byte, 16-bit and double reads, the longest of the six payload
        /// layouts.
        /// </summary>
        public class TrackPayload : PayloadBase
        {
            private byte kind;
            private byte grade;
            private byte category;
            private byte status;
            private short index;
            private double latitude;
            private double longitude;
            private double altitude;
            private short heading;
            private short speed;
            private short satellites;
            private byte fix;

            public byte Kind { get { return this.kind; } set { this.kind = value; } }
            public byte Grade { get { return this.grade; } set { this.grade = value; } }
            public byte Category { get { return this.category; } set { this.category = value; } }
            public byte Status { get { return this.status; } set { this.status = value; } }
            public short Index { get { return this.index; } set { this.index = value; } }
            public double Latitude { get { return this.latitude; } set { this.latitude = value; } }
            public double Longitude { get { return this.longitude; } set { this.longitude = value; } }
            public double Altitude { get { return this.altitude; } set { this.altitude = value; } }
            public short Heading { get { return this.heading; } set { this.heading = value; } }
            public short Speed { get { return this.speed; } set { this.speed = value; } }
            public short Satellites { get { return this.satellites; } set { this.satellites = value; } }
            public byte Fix { get { return this.fix; } set { this.fix = value; } }
        }

        /// <summary>
        /// Three bytes followed by three doubles, matching the order of the reads in the Position
        /// case.
        /// </summary>
        public class PositionPayload : PayloadBase
        {
            private byte zone;
            private byte band;
            private byte tier;
            private double x;
            private double y;
            private double z;

            public byte Zone { get { return this.zone; } set { this.zone = value; } }
            public byte Band { get { return this.band; } set { this.band = value; } }
            public byte Tier { get { return this.tier; } set { this.tier = value; } }
            public double X { get { return this.x; } set { this.x = value; } }
            public double Y { get { return this.y; } set { this.y = value; } }
            public double Z { get { return this.z; } set { this.z = value; } }
        }
    }

    /// <summary>
    /// Holds the five Control fields; the 32-bit Duration is the last one read.
    /// </summary>
    public class RtcDetailMessage : FrameBase
    {
        private byte command;
        private byte argument;
        private short gain;
        private short threshold;
        private int duration;

        public byte Command { get { return this.command; } set { this.command = value; } }
        public byte Argument { get { return this.argument; } set { this.argument = value; } }
        public short Gain { get { return this.gain; } set { this.gain = value; } }
        public short Threshold { get { return this.threshold; } set { this.threshold = value; } }
        public int Duration { get { return this.duration; } set { this.duration = value; } }
    }

    /// <summary>
    /// Holds the six Sensor fields in the order CreateRtcItrfEpoch reads them.
    /// </summary>
    public class RtcItrfEpochMessage : FrameBase
    {
        private byte frameFlag;
        /// <summary>
        /// Epoch is a short to match its 16-bit read, so values above 32767 cannot be held.
        /// </summary>
        private short epoch;
        private byte tectonicPlate;
        private double velocityX;
        private double velocityY;
        private double velocityZ;

        public byte FrameFlag { get { return this.frameFlag; } set { this.frameFlag = value; } }
        public short Epoch { get { return this.epoch; } set { this.epoch = value; } }
        public byte TectonicPlate { get { return this.tectonicPlate; } set { this.tectonicPlate = value; } }
        public double VelocityX { get { return this.velocityX; } set { this.velocityX = value; } }
        public double VelocityY { get { return this.velocityY; } set { this.velocityY = value; } }
        public double VelocityZ { get { return this.velocityZ; } set { this.velocityZ = value; } }
    }
}
