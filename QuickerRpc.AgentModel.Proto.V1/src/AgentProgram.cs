/*
 * Defines two protobuf message classes that turn steps of an automation program into the compact
 * binary wire format and back. AgentCompressedStep holds a runner key, a map from input names to
 * AgentCompressedInputParam values, a map of output names to strings, then and else lists of
 * further steps, and note, flag, delay and id scalars. The nested lists make a step the root of a
 * tree. Writing runs WriteTo → InternalWriteTo, with CalculateSize giving the same byte count;
 * reading runs Parser or MergeFrom → InternalMergeFrom, which dispatches on tags and keeps
 * unrecognized fields. Default values (empty, false, zero) are never written and never overwrite
 * on merge.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
namespace QuickerRpc.AgentModel.Proto.V1 {

  #region Messages
  /// <summary>
  ///步骤消息
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AgentCompressedStep : pb::IMessage<AgentCompressedStep>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory makes a fresh empty step, so parsing always starts from defaults
    /// rather than reusing an instance.
    /// </summary>
    private static readonly pb::MessageParser<AgentCompressedStep> _parser = new pb::MessageParser<AgentCompressedStep>(() => new AgentCompressedStep());
    /// <summary>
    /// Holds fields whose tags this class does not handle. It stays null until one is read, which
    /// is why every use below checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AgentCompressedStep> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 selects this message from the file descriptor's message list, so it has to stay in
      // step with the order of messages in that descriptor.
      get { return global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedProgramReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public const int StepRunnerKeyFieldNumber = 1;
    private string stepRunnerKey_ = "";

    public const int InputParamsFieldNumber = 2;
    /// <summary>
    /// Each map entry is written as its own length-delimited record under outer tag 18 (field 2,
    /// wire type 2). Inside the entry the key uses tag 10 (field 1) and the
    /// AgentCompressedInputParam value uses tag 18 (field 2).
    /// </summary>
    private static readonly pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam>.Codec _map_inputParams_codec
        = new pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForMessage(18, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam.Parser), 18);
    private readonly pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam> inputParams_ = new pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam>();

    public const int OutputParamsFieldNumber = 3;
    /// <summary>
    /// Same entry layout as the input map, but the value is a plain string and the outer tag is 26
    /// (field 3, wire type 2).
    /// </summary>
    private static readonly pbc::MapField<string, string>.Codec _map_outputParams_codec
        = new pbc::MapField<string, string>.Codec(pb::FieldCodec.ForString(10, ""), pb::FieldCodec.ForString(18, ""), 26);
    private readonly pbc::MapField<string, string> outputParams_ = new pbc::MapField<string, string>();

    public const int IfStepsFieldNumber = 4;
    /// <summary>
    /// Tag 34 is field 4 with wire type 2. Each then-step is written as a separately
    /// length-prefixed AgentCompressedStep, parsed with this same class's parser.
    /// </summary>
    private static readonly pb::FieldCodec<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> _repeated_ifSteps_codec
        = pb::FieldCodec.ForMessage(34, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep.Parser);
    private readonly pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> ifSteps_ = new pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep>();

    public const int ElseStepsFieldNumber = 5;
    /// <summary>
    /// Tag 42 is field 5 with wire type 2, the else-branch counterpart of the then-step list.
    /// </summary>
    private static readonly pb::FieldCodec<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> _repeated_elseSteps_codec
        = pb::FieldCodec.ForMessage(42, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep.Parser);
    private readonly pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> elseSteps_ = new pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep>();

    public const int NoteFieldNumber = 6;
    private string note_ = "";

    public const int DisabledFieldNumber = 7;
    private bool disabled_;

    public const int CollapsedFieldNumber = 8;
    private bool collapsed_;

    public const int DelayMsFieldNumber = 9;
    private int delayMs_;

    public const int StepIdFieldNumber = 10;
    private string stepId_ = "";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedStep() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedStep(AgentCompressedStep other) : this() {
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

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedStep Clone() {
      return new AgentCompressedStep(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string StepRunnerKey {
      get { return stepRunnerKey_; }
      set {
        // The setter rejects null, so the string fields are never null. The Length checks in
        // Equals, GetHashCode, WriteTo, CalculateSize and MergeFrom rely on that.
        stepRunnerKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedInputParam> InputParams {
      // Exposed read-only because the field is readonly. Callers change the map's contents in
      // place instead of assigning a new map.
      get { return inputParams_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::MapField<string, string> OutputParams {
      get { return outputParams_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> IfSteps {
      // Order matters here: Equals compares the lists element by element, and the wire output
      // keeps the list order.
      get { return ifSteps_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedStep> ElseSteps {
      get { return elseSteps_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Note {
      get { return note_; }
      set {
        note_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Disabled {
      get { return disabled_; }
      set {
        disabled_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Collapsed {
      get { return collapsed_; }
      set {
        collapsed_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int DelayMs {
      get { return delayMs_; }
      set {
        // Any int is accepted, including negatives. A negative value still serializes, but it
        // takes ten bytes on the wire (see CalculateSize).
        delayMs_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string StepId {
      get { return stepId_; }
      set {
        stepId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as AgentCompressedStep);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AgentCompressedStep other) {
      // A null argument, including a non-step object passed through the object overload, yields
      // false.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (StepRunnerKey != other.StepRunnerKey) return false;
      if (!InputParams.Equals(other.InputParams)) return false;
      if (!OutputParams.Equals(other.OutputParams)) return false;
      // Nested step lists are compared element by element in order, which recurses into each child
      // step's Equals.
      if(!ifSteps_.Equals(other.ifSteps_)) return false;
      if(!elseSteps_.Equals(other.elseSteps_)) return false;
      if (Note != other.Note) return false;
      if (Disabled != other.Disabled) return false;
      if (Collapsed != other.Collapsed) return false;
      if (DelayMs != other.DelayMs) return false;
      if (StepId != other.StepId) return false;
      // Unrecognized fields count too, so two steps that agree on every known field but carry
      // different unknown data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Default scalars are skipped, mirroring the serializer. The maps and lists are always mixed
      // in, since an empty one contributes its own fixed hash.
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

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Routes into InternalWriteTo through the library's buffered writer. Use CalculateSize first
      // when the caller needs to size a buffer exactly.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in field-number order, each only when it differs from its default. A
      // step whose every value is default serializes to zero bytes.
      if (StepRunnerKey.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(StepRunnerKey);
      }
      // Maps and lists write nothing when empty, so they need no guard like the scalar fields.
      inputParams_.WriteTo(ref output, _map_inputParams_codec);
      outputParams_.WriteTo(ref output, _map_outputParams_codec);
      ifSteps_.WriteTo(ref output, _repeated_ifSteps_codec);
      elseSteps_.WriteTo(ref output, _repeated_elseSteps_codec);
      if (Note.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(Note);
      }
      if (Disabled != false) {
        // Tag 56 is field 7 with wire type 0 (varint). Only true is ever written, as a single byte
        // 1.
        output.WriteRawTag(56);
        output.WriteBool(Disabled);
      }
      if (Collapsed != false) {
        output.WriteRawTag(64);
        output.WriteBool(Collapsed);
      }
      if (DelayMs != 0) {
        // Tag 72 is field 9 as a varint.
        output.WriteRawTag(72);
        output.WriteInt32(DelayMs);
      }
      if (StepId.Length != 0) {
        output.WriteRawTag(82);
        output.WriteString(StepId);
      }
      // Unknown fields read earlier are written back after all known fields, which preserves data
      // this class does not understand.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // The total must equal exactly what InternalWriteTo emits, so every branch here mirrors a
      // branch there.
      int size = 0;
      if (StepRunnerKey.Length != 0) {
        // One byte for the tag, plus the UTF-8 length prefix and bytes. For example, "abc" gives 1
        // + (1 + 3) = 5.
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
        // One tag byte plus a one-byte varint for true.
        size += 1 + 1;
      }
      if (Collapsed != false) {
        size += 1 + 1;
      }
      if (DelayMs != 0) {
        // Positive values use varint length, for example 300 → 1 + 2 = 3 bytes. A negative value
        // is sign-extended to ten bytes, so -1 → 1 + 10 = 11.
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

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AgentCompressedStep other) {
      // Merging null leaves this step unchanged instead of throwing.
      if (other == null) {
        return;
      }
      // Only non-empty values overwrite. A merge can set a field but can never clear it back to
      // empty, false or zero.
      if (other.StepRunnerKey.Length != 0) {
        StepRunnerKey = other.StepRunnerKey;
      }
      // For entries keyed in both maps, the other step's value replaces this one. Keys found only
      // here are kept.
      inputParams_.MergeFrom(other.inputParams_);
      outputParams_.MergeFrom(other.outputParams_);
      // Child steps are appended after the existing ones, never replaced, so merging the same step
      // twice doubles its then and else lists.
      ifSteps_.Add(other.ifSteps_);
      elseSteps_.Add(other.elseSteps_);
      if (other.Note.Length != 0) {
        Note = other.Note;
      }
      if (other.Disabled != false) {
        // Because false is the default, merging can only turn Disabled on, never off.
        Disabled = other.Disabled;
      }
      if (other.Collapsed != false) {
        Collapsed = other.Collapsed;
      }
      if (other.DelayMs != 0) {
        DelayMs = other.DelayMs;
      }
      if (other.StepId.Length != 0) {
        StepId = other.StepId;
      }
      // Unknown fields from both sides are combined rather than one side replacing the other.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Parses into this existing instance, so values already present are merged with the input,
      // following the same rules as the field-by-field loop.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // A zero tag marks the end of input, so the loop consumes fields until the stream or the
      // enclosing length limit runs out.
      while ((tag = input.ReadTag()) != 0) {
      // Wire type 4 ends a group. Stopping here hands control back to the enclosing reader when
      // this message sits inside one.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag not matched below, including a known field number arriving with an
            // unexpected wire type, is kept as an unknown field rather than rejected.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If a scalar field appears more than once in the input, the last occurrence wins.
            StepRunnerKey = input.ReadString();
            break;
          }
          case 18: {
            // Each tag 18 record carries one map entry. A repeated key replaces the earlier entry,
            // so a later value wins.
            inputParams_.AddEntriesFrom(ref input, _map_inputParams_codec);
            break;
          }
          case 26: {
            outputParams_.AddEntriesFrom(ref input, _map_outputParams_codec);
            break;
          }
          case 34: {
            // Reading a nested step recurses into this same method. The depth of then and else
            // nesting is therefore bounded by the input's recursion limit.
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
            Disabled = input.ReadBool();
            break;
          }
          case 64: {
            Collapsed = input.ReadBool();
            break;
          }
          case 72: {
            // Reads a varint as int32, so the ten-byte encoding of a negative delay is decoded
            // back to the same negative value.
            DelayMs = input.ReadInt32();
            break;
          }
          case 82: {
            // Tag 82 is field 10 with wire type 2.
            StepId = input.ReadString();
            break;
          }
        }
      }
    }

  }

  /// <summary>
  /// Value type of the step's input map. It pairs two strings, VarKey and Value, and follows the
  /// same write, size, merge and parse scheme as the step, only with two fields.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AgentCompressedInputParam : pb::IMessage<AgentCompressedInputParam>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Used both for standalone parsing and as the value parser inside the step's input-map codec.
    /// </summary>
    private static readonly pb::MessageParser<AgentCompressedInputParam> _parser = new pb::MessageParser<AgentCompressedInputParam>(() => new AgentCompressedInputParam());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AgentCompressedInputParam> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 2 selects this message from the same descriptor list the step uses at index 1.
      get { return global::QuickerRpc.AgentModel.Proto.V1.AgentCompressedProgramReflection.Descriptor.MessageTypes[2]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public const int VarKeyFieldNumber = 1;
    private string varKey_ = "";

    public const int ValueFieldNumber = 2;
    private string value_ = "";

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedInputParam() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedInputParam(AgentCompressedInputParam other) : this() {
      varKey_ = other.varKey_;
      value_ = other.value_;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AgentCompressedInputParam Clone() {
      return new AgentCompressedInputParam(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string VarKey {
      get { return varKey_; }
      set {
        // Null is rejected here as in the step, so VarKey and Value are always non-null strings.
        varKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Value {
      get { return value_; }
      set {
        value_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as AgentCompressedInputParam);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AgentCompressedInputParam other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (VarKey != other.VarKey) return false;
      if (Value != other.Value) return false;
      // As in the step, differing unknown fields make otherwise identical params unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Empty strings are skipped, so a param with both fields empty and no unknown data hashes to
      // 1.
      if (VarKey.Length != 0) hash ^= VarKey.GetHashCode();
      if (Value.Length != 0) hash ^= Value.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Tag 10 is field 1 and tag 18 is field 2, both length-delimited. An all-empty param writes
      // nothing, and inside a map entry it still appears as an empty value record.
      if (VarKey.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(VarKey);
      }
      if (Value.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Value);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (VarKey.Length != 0) {
        // One tag byte plus the length prefix and UTF-8 bytes. For example, VarKey "x" and Value
        // "yz" give (1 + 2) + (1 + 3) = 7.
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

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AgentCompressedInputParam other) {
      if (other == null) {
        return;
      }
      // As in the step, an empty string in the source never clears a non-empty one here.
      if (other.VarKey.Length != 0) {
        VarKey = other.VarKey;
      }
      if (other.Value.Length != 0) {
        Value = other.Value;
      }
      // Unknown fields from both params are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      // End-group tags stop parsing, the same as in the step.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unmatched tags are stored so a later write reproduces them.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated tag 10 in one record overwrites, so the last VarKey read is kept.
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

  #endregion

}

#endregion Designer generated code
