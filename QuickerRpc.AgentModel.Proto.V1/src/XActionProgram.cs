/*
 * Encodes one step of an action program, and its named parameters, as Protocol Buffers messages.
 * XStepData holds a runner key, a map of named XStepParamData inputs, a string-to-string output
 * map, two recursive lists of child XStepData for the if and else branches, and scalar settings.
 * Each class writes itself in InternalWriteTo and sizes itself in CalculateSize using the same
 * presence rules, and it reads through InternalMergeFrom, which dispatches on wire tags.
 * Unrecognized fields are kept in _unknownFields so they survive a read-write round trip. Scalars
 * at their default (empty string, false, zero) are never written, so an omitted field and a
 * default field parse to equal objects.
 */
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace QuickerRpc.AgentModel.Proto.V1 {

  #region Messages
  /// <summary>
  /// One named input of a step: two non-null strings, VarKey and Value, each defaulting to empty
  /// and independent of the other.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class XStepParamData : pb::IMessage<XStepParamData>, pb::IBufferMessage {
    /// <summary>
    /// A single shared parser whose factory makes an empty instance; parsing then fills that
    /// instance through InternalMergeFrom.
    /// </summary>
    private static readonly pb::MessageParser<XStepParamData> _parser = new pb::MessageParser<XStepParamData>(() => new XStepParamData());
    /// <summary>
    /// Stays null until a tag this class does not handle is read; after that it is written back
    /// out, sized, compared and hashed along with the known fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<XStepParamData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position of this message in the descriptor list held by XActionProgramReflection; it must
      // match that list, or reflection and ToString will describe the wrong type.
      get { return global::QuickerRpc.AgentModel.Proto.V1.XActionProgramReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepParamData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepParamData(XStepParamData other) : this() {
      // Strings are immutable, so plain assignment is enough; only the unknown-field set needs its
      // own clone so the two messages do not share it.
      varKey_ = other.varKey_;
      value_ = other.value_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepParamData Clone() {
      return new XStepParamData(this);
    }

    /// <summary>Field number for the "var_key" field.</summary>
    public const int VarKeyFieldNumber = 1;
    /// <summary>
    /// Starts as empty rather than null, so Length checks elsewhere never meet a null.
    /// </summary>
    private string varKey_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VarKey {
      get { return varKey_; }
      set {
        // CheckNotNull throws ArgumentNullException on null, so the field can be cleared only by
        // assigning an empty string.
        varKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "value" field.</summary>
    public const int ValueFieldNumber = 2;
    private string value_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as XStepParamData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(XStepParamData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Ordinal string comparison; messages with identical known fields still differ if their
      // unknown fields differ.
      if (VarKey != other.VarKey) return false;
      if (Value != other.Value) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Empty strings add nothing, so an empty message with no unknown fields hashes to 1; this
      // agrees with Equals, since "" equals "".
      int hash = 1;
      if (VarKey.Length != 0) hash ^= VarKey.GetHashCode();
      if (Value.Length != 0) hash ^= Value.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes to InternalWriteTo through the span-based writer, so both write
      // paths share one encoding.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 shifted left by 3, OR wire type 2 (length-delimited); an empty VarKey is
      // omitted entirely.
      if (VarKey.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(VarKey);
      }
      if (Value.Length != 0) {
        // Tag 18 = 2 << 3 | 2, the length-delimited tag for field 2.
        output.WriteRawTag(18);
        output.WriteString(Value);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must match InternalWriteTo byte for byte, because callers use it for length prefixes and
      // buffer sizes.
      int size = 0;
      if (VarKey.Length != 0) {
        // One tag byte (field numbers below 16 fit in one varint byte) plus the length varint and
        // UTF-8 bytes; for VarKey "abc" that is 1 + 1 + 3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(VarKey);
      }
      if (Value.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Value);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(XStepParamData other) {
      // A null source merges nothing and does not throw.
      if (other == null) {
        return;
      }
      // Only non-empty values overwrite, so merging can never clear a field that is already set
      // here.
      if (other.VarKey.Length != 0) {
        VarKey = other.VarKey;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Reads on top of the current values rather than resetting them, so reading into a used
      // instance overlays the new data.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the message or input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group; returning here leaves that tag for an enclosing
        // group reader.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any other tag, including a known field number with an unexpected wire type, is
            // stored whole in _unknownFields rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the tag repeats, the last value read wins, following the protobuf rule for
            // singular fields.
            VarKey = input.ReadString();
            break;
          }
          case 18: {
            Value = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// A single step whose IfSteps and ElseSteps hold more XStepData, so a program is a tree. When
  /// reading, its depth is bounded only by the input stream's recursion limit.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class XStepData : pb::IMessage<XStepData>, pb::IBufferMessage {
    private static readonly pb::MessageParser<XStepData> _parser = new pb::MessageParser<XStepData>(() => new XStepData());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<XStepData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Position 1 in the same descriptor list; it must stay in step with XActionProgramReflection
      // just as XStepParamData's index does.
      get { return global::QuickerRpc.AgentModel.Proto.V1.XActionProgramReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepData(XStepData other) : this() {
      // The collections go through their own Clone rather than being assigned, so the new message
      // gets separate containers; strings, bools and the int are copied as values.
      stepRunnerKey_ = other.stepRunnerKey_;
      inputParams_ = other.inputParams_.Clone();
      outputParams_ = other.outputParams_.Clone();
      ifSteps_ = other.ifSteps_.Clone();
      elseSteps_ = other.elseSteps_.Clone();
      note_ = other.note_;
      disabled_ = other.disabled_;
      collapsed_ = other.collapsed_;
      delayMs_ = other.delayMs_;
      stepId_ = other.stepId_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public XStepData Clone() {
      return new XStepData(this);
    }

    /// <summary>Field number for the "step_runner_key" field.</summary>
    public const int StepRunnerKeyFieldNumber = 1;
    private string stepRunnerKey_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string StepRunnerKey {
      get { return stepRunnerKey_; }
      set {
        stepRunnerKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "input_params" field.</summary>
    public const int InputParamsFieldNumber = 2;
    /// <summary>
    /// Each map entry is an embedded message: the key uses entry tag 10 (string field 1) and the
    /// value uses entry tag 18 (message field 2). The whole entry is wrapped under outer tag 18 = 2
    /// &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData>.Codec _map_inputParams_codec
        = new pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData>.Codec(pb::FieldCodec.ForString(10), pb::FieldCodec.ForMessage(18, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData.Parser), 18);
    /// <summary>
    /// Read-only with no setter, so callers edit the map in place and cannot replace it.
    /// </summary>
    private readonly pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData> inputParams_ = new pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.XStepParamData> InputParams {
      get { return inputParams_; }
    }

    /// <summary>Field number for the "output_params" field.</summary>
    public const int OutputParamsFieldNumber = 3;
    /// <summary>
    /// Same entry layout, but with a string value; the outer tag is 26 = 3 &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_outputParams_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10), pb::FieldCodec.ForString(18), 26);
    private readonly pbc::MapField<string, string> outputParams_ = new pbc::MapField<string, string>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, string> OutputParams {
      get { return outputParams_; }
    }

    /// <summary>Field number for the "if_steps" field.</summary>
    public const int IfStepsFieldNumber = 4;
    /// <summary>
    /// Each child step is written as its own length-delimited message under tag 34 = 4 &lt;&lt; 3 |
    /// 2. XStepData.Parser is reused recursively to read it.
    /// </summary>
    private static readonly pb::FieldCodec<global::QuickerRpc.AgentModel.Proto.V1.XStepData> _repeated_ifSteps_codec
        = pb::FieldCodec.ForMessage(34, global::QuickerRpc.AgentModel.Proto.V1.XStepData.Parser);
    private readonly pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData> ifSteps_ = new pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData> IfSteps {
      get { return ifSteps_; }
    }

    /// <summary>Field number for the "else_steps" field.</summary>
    public const int ElseStepsFieldNumber = 5;
    /// <summary>
    /// The else branch mirrors IfSteps, using tag 42 = 5 &lt;&lt; 3 | 2.
    /// </summary>
    private static readonly pb::FieldCodec<global::QuickerRpc.AgentModel.Proto.V1.XStepData> _repeated_elseSteps_codec
        = pb::FieldCodec.ForMessage(42, global::QuickerRpc.AgentModel.Proto.V1.XStepData.Parser);
    private readonly pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData> elseSteps_ = new pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData>();
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.XStepData> ElseSteps {
      get { return elseSteps_; }
    }

    /// <summary>Field number for the "note" field.</summary>
    public const int NoteFieldNumber = 6;
    private string note_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Note {
      get { return note_; }
      set {
        note_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "disabled" field.</summary>
    public const int DisabledFieldNumber = 7;
    private bool disabled_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Disabled {
      get { return disabled_; }
      set {
        disabled_ = value;
      }
    }

    /// <summary>Field number for the "collapsed" field.</summary>
    public const int CollapsedFieldNumber = 8;
    private bool collapsed_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Collapsed {
      get { return collapsed_; }
      set {
        collapsed_ = value;
      }
    }

    /// <summary>Field number for the "delay_ms" field.</summary>
    public const int DelayMsFieldNumber = 9;
    /// <summary>
    /// No range check is done: negative delays are accepted and stored as given.
    /// </summary>
    private int delayMs_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DelayMs {
      get { return delayMs_; }
      set {
        delayMs_ = value;
      }
    }

    /// <summary>Field number for the "step_id" field.</summary>
    public const int StepIdFieldNumber = 10;
    /// <summary>
    /// A non-null string like the others; nothing here enforces uniqueness across steps.
    /// </summary>
    private string stepId_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string StepId {
      get { return stepId_; }
      set {
        stepId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as XStepData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(XStepData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (StepRunnerKey != other.StepRunnerKey) return false;
      // Map equality compares entries regardless of order, while the list checks below compare
      // element by element in order, recursing into nested steps.
      if (!InputParams.Equals(other.InputParams)) return false;
      if (!OutputParams.Equals(other.OutputParams)) return false;
      if(!ifSteps_.Equals(other.ifSteps_)) return false;
      if(!elseSteps_.Equals(other.elseSteps_)) return false;
      if (Note != other.Note) return false;
      if (Disabled != other.Disabled) return false;
      if (Collapsed != other.Collapsed) return false;
      if (DelayMs != other.DelayMs) return false;
      if (StepId != other.StepId) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Scalars at their default are skipped, but the four collections are always XORed in, even
      // when they are empty.
      if (StepRunnerKey.Length != 0) hash ^= StepRunnerKey.GetHashCode();
      hash ^= InputParams.GetHashCode();
      hash ^= OutputParams.GetHashCode();
      hash ^= ifSteps_.GetHashCode();
      hash ^= elseSteps_.GetHashCode();
      if (Note.Length != 0) hash ^= Note.GetHashCode();
      if (Disabled != false) hash ^= Disabled.GetHashCode();
      if (Collapsed != false) hash ^= Collapsed.GetHashCode();
      if (DelayMs != 0) hash ^= DelayMs.GetHashCode();
      if (StepId.Length != 0) hash ^= StepId.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order; each collection's WriteTo emits nothing when it
      // is empty, so no presence check is needed for them.
      if (StepRunnerKey.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(StepRunnerKey);
      }
      inputParams_.WriteTo(ref output, _map_inputParams_codec);
      outputParams_.WriteTo(ref output, _map_outputParams_codec);
      ifSteps_.WriteTo(ref output, _repeated_ifSteps_codec);
      elseSteps_.WriteTo(ref output, _repeated_elseSteps_codec);
      if (Note.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Note);
      }
      if (Disabled != false) {
        // Tag 56 = 7 << 3 | 0, a varint; only true is ever written, so false and absent look the
        // same on the wire.
        output.WriteRawTag(56);
        output.WriteBool(Disabled);
      }
      if (Collapsed != false) {
        // Tag 64 = 8 << 3 | 0, the varint tag for field 8.
        output.WriteRawTag(64);
        output.WriteBool(Collapsed);
      }
      if (DelayMs != 0) {
        // Tag 72 = 9 << 3 | 0; the int is written as a varint, so a negative value takes ten
        // bytes.
        output.WriteRawTag(72);
        output.WriteInt32(DelayMs);
      }
      if (StepId.Length != 0) {
        // Tag 82 = 10 << 3 | 2, still one tag byte because 82 is below 128.
        output.WriteRawTag(82);
        output.WriteString(StepId);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (StepRunnerKey.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(StepRunnerKey);
      }
      size += inputParams_.CalculateSize(_map_inputParams_codec);
      size += outputParams_.CalculateSize(_map_outputParams_codec);
      size += ifSteps_.CalculateSize(_repeated_ifSteps_codec);
      size += elseSteps_.CalculateSize(_repeated_elseSteps_codec);
      if (Note.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Note);
      }
      if (Disabled != false) {
        // A true bool costs one tag byte plus one varint byte, so the size is a fixed 2 with no
        // computation.
        size += 1 + 1;
      }
      if (Collapsed != false) {
        size += 1 + 1;
      }
      if (DelayMs != 0) {
        // DelayMs 500 needs a 2-byte varint, so it adds 3 bytes; DelayMs -1 adds 1 + 10 = 11
        // bytes, because negative int32 values are sign-extended to 64 bits.
        size += 1 + pb::CodedOutputStream.ComputeInt32Size(DelayMs);
      }
      if (StepId.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(StepId);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(XStepData other) {
      if (other == null) {
        return;
      }
      if (other.StepRunnerKey.Length != 0) {
        StepRunnerKey = other.StepRunnerKey;
      }
      // Map entries from other are added, with a shared key taking other's value; entries that
      // exist only here are kept.
      inputParams_.MergeFrom(other.inputParams_);
      outputParams_.MergeFrom(other.outputParams_);
      // Lists are appended to, not replaced, so merging a step with a copy of itself doubles both
      // branches.
      ifSteps_.Add(other.ifSteps_);
      elseSteps_.Add(other.elseSteps_);
      if (other.Note.Length != 0) {
        Note = other.Note;
      }
      // A merge can only turn Disabled or Collapsed on, never off, because false is treated as
      // unset.
      if (other.Disabled != false) {
        Disabled = other.Disabled;
      }
      if (other.Collapsed != false) {
        Collapsed = other.Collapsed;
      }
      // A zero delay in other leaves the current delay unchanged, so a merge cannot reset the
      // delay to 0.
      if (other.DelayMs != 0) {
        DelayMs = other.DelayMs;
      }
      if (other.StepId.Length != 0) {
        StepId = other.StepId;
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            StepRunnerKey = input.ReadString();
            break;
          }
          case 18: {
            // Each tag-18 occurrence carries one entry; when keys repeat across entries, the later
            // one replaces the earlier one.
            inputParams_.AddEntriesFrom(ref input, _map_inputParams_codec);
            break;
          }
          case 26: {
            outputParams_.AddEntriesFrom(ref input, _map_outputParams_codec);
            break;
          }
          case 34: {
            // Each tag-34 occurrence adds one parsed child step, so the order on the wire becomes
            // the list order.
            ifSteps_.AddEntriesFrom(ref input, _repeated_ifSteps_codec);
            break;
          }
          case 42: {
            elseSteps_.AddEntriesFrom(ref input, _repeated_elseSteps_codec);
            break;
          }
          case 50: {
            Note = input.ReadString();
            break;
          }
          case 56: {
            // A bool is read as a varint, and any nonzero value is treated as true.
            Disabled = input.ReadBool();
            break;
          }
          case 64: {
            Collapsed = input.ReadBool();
            break;
          }
          case 72: {
            // Accepts the full signed range, including the ten-byte negative form that the writer
            // produces.
            DelayMs = input.ReadInt32();
            break;
          }
          case 82: {
            // As with the other strings, a repeated tag overwrites the earlier value.
            StepId = input.ReadString();
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
