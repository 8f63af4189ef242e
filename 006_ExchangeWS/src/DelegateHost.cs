using System;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;

internal sealed partial class DelegateHost
{
  /// <summary>
  /// Signed comparison. Enum operands are turned into integers first: Int32 when the left value is
  /// read through SingleValue, Int64 otherwise. Left kinds other than 14, 10, 17 and 18 return
  /// false.
  /// </summary>
  private static bool IsLessThan(VariantValue left, VariantValue right)
  {
    bool result = false;
    switch (left.GetKind())
    {
      case 14:
        if (right.GetKind() == 17)
        {
          VariantValue first = left;
          SingleValue converted = new SingleValue();
          converted.SetInt32(Convert.ToInt32((object) ((DateTimeValue) right).GetEnumValue()));
          return IsLessThan(first, (VariantValue) converted);
        }
        result = ((SingleValue) left).GetInt32() < ((SingleValue) right).GetInt32();
        break;
      case 10:
        if (right.GetKind() == 17)
        {
          VariantValue first = left;
          DecimalValue converted = new DecimalValue();
          converted.SetInt64(Convert.ToInt64((object) ((DateTimeValue) right).GetEnumValue()));
          return IsLessThan(first, (VariantValue) converted);
        }
        if (right.GetKind() == 14)
        {
          VariantValue first = left;
          DecimalValue widened = new DecimalValue();
          widened.SetInt64((long) ((SingleValue) right).GetInt32());
          return IsLessThan(first, (VariantValue) widened);
        }
        result = ((DecimalValue) left).GetInt64() < ((DecimalValue) right).GetInt64();
        break;
      // An enum on the left is widened to Int64 and compared again. A right value of kind 14 is
      // then widened by the kind 10 branch.
      case 17:
        DecimalValue enumValue = new DecimalValue();
        enumValue.SetInt64(Convert.ToInt64((object) ((DateTimeValue) left).GetEnumValue()));
        return IsLessThan((VariantValue) enumValue, right);
      case 18:
        result = ((TimeSpanValue) left).GetDouble() < ((TimeSpanValue) right).GetDouble();
        break;
    }
    return result;
  }

  private void PushDefaultInt16(VariantValue operand)
  {
    this.LoadTyped(typeof (short));
  }

  private void Nop2(VariantValue operand)
  {
  }

  /// <summary>
  /// Token kind 0 resolves directly through the module. Otherwise the reference is resolved by name
  /// or generic position. cacheable is cleared whenever the result depends on the current generic
  /// arguments.
  /// </summary>
  private Type ResolveType(int token, ExceptionHandlerInfo info, ref bool cacheable, bool resolveArguments)
  {
    if (info.GetTokenKind() == 0)
      return this.module.ResolveType(info.GetToken());
    Type type;
    SwitchInstruction reference = (SwitchInstruction) info.GetReference();
    if (reference.IsGenericParameter())
    {
      // The type-parameter index takes precedence over the method-parameter index. A reference
      // with neither index set cannot be resolved.
      if (reference.GetTypeParameterIndex() != -1)
      {
        if (this.genericTypeArgs == null)
          throw new InvalidOperationException(StringTable.Get(1968685010));
        type = this.genericTypeArgs[reference.GetTypeParameterIndex()];
      }
      else
      {
        if (reference.GetMethodParameterIndex() == -1)
          throw new Exception();
        if (this.methodTypeArgs == null)
          throw new InvalidOperationException(StringTable.Get(1968684995));
        type = this.methodTypeArgs[reference.GetMethodParameterIndex()];
      }
      // Suffixes parsed from the reference name are applied again to the bound argument, so a
      // modified generic parameter resolves to the matching modified type.
      ItemStack<IntPair> modifiers = TypeHelper.ParseModifiers(reference.GetTypeName());
      type = TypeHelper.ApplyModifiers(type, modifiers);
      cacheable = false;
      return type;
    }
    string qualifiedName = reference.GetTypeName();
    type = Type.GetType(qualifiedName);
    if ((object) type == null)
    {
      // The name is taken as assembly-qualified: the text before the first comma is the type name
      // and the rest is the assembly name.
      int index = qualifiedName.IndexOf(',');
      string typeName = qualifiedName.Substring(0, index);
      string assemblyName = qualifiedName.Substring(index + 1).Trim();
      if (assemblyName.Equals(RuntimeTypeHelper.TargetAssembly.FullName, StringComparison.Ordinal))
      {
        type = RuntimeTypeHelper.TargetAssembly.GetType(typeName);
      }
      else
      {
        foreach (Assembly loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
        {
          string location = (string) null;
          try
          {
            location = loadedAssembly.Location;
          }
          catch (NotSupportedException)
          {
          }
          // Only assemblies with no location are matched by full name here. Location throws
          // NotSupportedException for dynamic assemblies, so that case is treated as no location.
          if (string.IsNullOrEmpty(location) && loadedAssembly.FullName.Equals(assemblyName, StringComparison.Ordinal))
          {
            type = loadedAssembly.GetType(typeName);
            if ((object) type != null)
              break;
          }
        }
      }
      // Last resort, limited to names with a specific prefix and content. It loads the assembly
      // and scans all its types by FullName. Any failure is swallowed and leaves type null.
      if ((object) type == null && typeName.StartsWith(StringTable.Get(1968684860), StringComparison.Ordinal) && typeName.Contains(StringTable.Get(1968684826)))
      {
        try
        {
          Assembly assembly = Assembly.Load(assemblyName);
          Type[] types = assembly.GetTypes();
          foreach (Type candidate in types)
          {
            if (candidate.FullName == typeName)
            {
              type = candidate;
              break;
            }
          }
        }
        catch
        {
        }
      }
    }
    if (reference.IsGenericInstance())
    {
      Type[] typeArguments = new Type[reference.GetGenericArguments().Length];
      for (int index = 0; index < reference.GetGenericArguments().Length; ++index)
        typeArguments[index] = this.ResolveType(reference.GetGenericArguments()[index].GetToken(), resolveArguments);
      if (typeArguments != null)
      {
        // Modifiers are stripped to reach the generic definition, which is closed over the
        // resolved arguments, and then the modifiers are put back.
        Type genericTypeDefinition = TypeHelper.StripModifiers(type).GetGenericTypeDefinition();
        ItemStack<IntPair> modifiers = TypeHelper.GetModifiers(type);
        type = genericTypeDefinition.MakeGenericType(typeArguments);
        type = TypeHelper.ApplyModifiers(type, modifiers);
      }
      cacheable = false;
    }
    return type;
  }

  /// <summary>
  /// Enum values convert through UInt64, so a negative underlying value throws OverflowException
  /// instead of producing a negative double.
  /// </summary>
  private void ConvertToDouble2(VariantValue operand)
  {
    VariantValue value = this.PopValue();
    int kind = value.GetKind();
    double result;
    switch (kind)
    {
      case 10:
        result = (double) ((DecimalValue) value).GetInt64();
        break;
      case 14:
        result = (double) ((SingleValue) value).GetInt32();
        break;
      case 17:
        result = (double) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue());
        break;
      case 18:
        result = ((TimeSpanValue) value).GetDouble();
        break;
      default:
        throw new InvalidOperationException();
    }
    TimeSpanValue converted = new TimeSpanValue();
    converted.SetDouble(result);
    this.PushValue((VariantValue) converted);
  }

  /// <summary>
  /// Kind 10 uses the low 32 bits unchecked, so 0x100000005 becomes 5. With checkOverflow, a
  /// negative Int64 or an out-of-range value throws OverflowException. The result is pushed as the
  /// same bits in an Int32, so uint.MaxValue is pushed as -1.
  /// </summary>
  private void ConvertToUInt32(bool checkOverflow)
  {
    VariantValue value = this.PopValue();
    int kind = value.GetKind();
    uint result;
    switch (kind)
    {
      case 10:
        if (checkOverflow)
        {
          result = checked ((uint) (ulong) ((DecimalValue) value).GetInt64());
          break;
        }
        result = (uint) ((ulong) ((DecimalValue) value).GetInt64() & (ulong) uint.MaxValue);
        break;
      case 14:
        if (checkOverflow)
        {
          result = checked ((uint) ((SingleValue) value).GetInt32());
          break;
        }
        result = (uint) ((SingleValue) value).GetInt32();
        break;
      // Enum values go through Convert.ToUInt64, which throws OverflowException for a negative
      // underlying value.
      case 17:
        if (checkOverflow)
        {
          result = checked ((uint) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue()));
          break;
        }
        result = (uint) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue());
        break;
      case 18:
        if (checkOverflow)
        {
          result = checked ((uint) ((TimeSpanValue) value).GetDouble());
          break;
        }
        result = (uint) ((TimeSpanValue) value).GetDouble();
        break;
      default:
        throw new InvalidOperationException();
    }
    SingleValue converted = new SingleValue();
    converted.SetInt32((int) result);
    this.PushValue((VariantValue) converted);
  }

  /// <summary>
  /// Mixed widths are widened to Int64. An enum operand is converted according to its underlying
  /// type, and 64-bit enums take the Int64 path. Convert.ToInt64 throws OverflowException for a
  /// ulong enum above long.MaxValue.
  /// </summary>
  private VariantValue Remainder(VariantValue left, VariantValue right, bool unsigned)
  {
    if (left.GetKind() == 14)
    {
      if (right.GetKind() == 14)
      {
        int dividend = ((SingleValue) left).GetInt32();
        int divisor = ((SingleValue) right).GetInt32();
        if (!unsigned)
        {
          SingleValue signedResult = new SingleValue();
          signedResult.SetInt32(dividend % divisor);
          return (VariantValue) signedResult;
        }
        // In unsigned mode the bits are read as uint. -1 % 10 gives 5 here, against -1 in signed
        // mode.
        uint unsignedDividend = (uint) ((SingleValue) left).GetInt32();
        uint unsignedDivisor = (uint) ((SingleValue) right).GetInt32();
        SingleValue unsignedResult = new SingleValue();
        unsignedResult.SetInt32((int) ((long) unsignedDividend % (long) unsignedDivisor));
        return (VariantValue) unsignedResult;
      }
      if (right.GetKind() == 10)
      {
        DecimalValue widened = new DecimalValue();
        widened.SetInt64((long) ((SingleValue) left).GetInt32());
        return DelegateHost.RemainderInt64((VariantValue) widened, right, unsigned);
      }
      if (right.GetKind() == 17)
      {
        Type underlyingType = Enum.GetUnderlyingType(right.GetBoxedValue().GetType());
        if (underlyingType == typeof (long) || underlyingType == typeof (ulong))
        {
          DecimalValue widenedLeft = new DecimalValue();
          widenedLeft.SetInt64((long) ((SingleValue) left).GetInt32());
          DecimalValue widenedRight = new DecimalValue();
          widenedRight.SetInt64(Convert.ToInt64(right.GetBoxedValue()));
          return DelegateHost.RemainderInt64((VariantValue) widenedLeft, (VariantValue) widenedRight, unsigned);
        }
        VariantValue first = left;
        SingleValue converted = new SingleValue();
        converted.SetInt32(Convert.ToInt32(right.GetBoxedValue()));
        return this.Remainder(first, (VariantValue) converted, unsigned);
      }
    }
    if (left.GetKind() == 10)
    {
      if (right.GetKind() == 10)
        return DelegateHost.RemainderInt64(left, right, unsigned);
      if (right.GetKind() == 14)
      {
        VariantValue first = left;
        DecimalValue widened = new DecimalValue();
        widened.SetInt64((long) ((SingleValue) right).GetInt32());
        return DelegateHost.RemainderInt64(first, (VariantValue) widened, unsigned);
      }
      if (right.GetKind() == 17)
      {
        Type underlyingType = Enum.GetUnderlyingType(right.GetBoxedValue().GetType());
        if (underlyingType == typeof (long) || underlyingType == typeof (ulong))
        {
          VariantValue first = left;
          DecimalValue widened = new DecimalValue();
          widened.SetInt64(Convert.ToInt64(right.GetBoxedValue()));
          return DelegateHost.RemainderInt64(first, (VariantValue) widened, unsigned);
        }
        VariantValue firstValue = left;
        SingleValue converted = new SingleValue();
        converted.SetInt32(Convert.ToInt32(right.GetBoxedValue()));
        return this.Remainder(firstValue, (VariantValue) converted, unsigned);
      }
    }
    // Floating-point remainder follows IEEE rules, so a zero divisor yields NaN instead of
    // throwing.
    if (left.GetKind() == 18 && right.GetKind() == 18)
    {
      TimeSpanValue doubleResult = new TimeSpanValue();
      doubleResult.SetDouble((double) ((TimeSpanValue) left).GetDouble() % (double) ((TimeSpanValue) right).GetDouble());
      return (VariantValue) doubleResult;
    }
    if (left.GetKind() == 17)
    {
      Type underlyingType = Enum.GetUnderlyingType(left.GetBoxedValue().GetType());
      if (underlyingType == typeof (long) || underlyingType == typeof (ulong))
      {
        DecimalValue widened = new DecimalValue();
        widened.SetInt64(Convert.ToInt64(left.GetBoxedValue()));
        return this.Remainder((VariantValue) widened, right, unsigned);
      }
      SingleValue converted = new SingleValue();
      converted.SetInt32(Convert.ToInt32(left.GetBoxedValue()));
      return this.Remainder((VariantValue) converted, right, unsigned);
    }
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Fixed 22-byte layout read in this order: Int16 flags, Int32 catch token, then try offset, try
  /// length, handler offset and handler length as UInt32. The writer must use the same order.
  /// </summary>
  private static ExceptionClause2 ReadMethodHeader(BodyReader reader)
  {
    ExceptionClause2 clause = new ExceptionClause2();
    clause.SetFlags(reader.ReadInt16());
    clause.SetCatchToken(reader.ReadInt32());
    clause.SetTryOffset(reader.ReadUInt32());
    clause.SetTryLength(reader.ReadUInt32());
    clause.SetHandlerOffset(reader.ReadUInt32());
    clause.SetHandlerLength(reader.ReadUInt32());
    return clause;
  }

  private void PushOperand(VariantValue operand)
  {
    this.PushValue(operand);
  }

  private void StoreIndirect(VariantValue operand)
  {
    this.StoreThroughReference();
  }

  /// <summary>
  /// The value is on top of the stack and the reference is below it, so the pops must stay in this
  /// order.
  /// </summary>
  private void StoreThroughReference()
  {
    VariantValue value = this.PopValue();
    ByRefSlot slot = (ByRefSlot) this.PopValue();
    this.StoreOperand(slot, value);
  }

  /// <summary>
  /// Double-checked lock on the shared host. Only the first instance builds the table under the
  /// lock. SetInitialized comes last, so no thread sees the flag before the table and the
  /// NoOpOperation step are done.
  /// </summary>
  private void EnsureTableInitialized()
  {
    if (!this.host.IsInitialized())
    {
      SharedStore sharedHost = this.host;
      lock (sharedHost)
      {
        if (!this.host.IsInitialized())
        {
          this.handlerTable = this.BuildHandlerTable();
          this.NoOpOperation();
          this.host.SetInitialized(true);
        }
      }
    }
    // Instances that arrive after the shared flag is set still need their own table. An instance
    // that built one under the lock skips this.
    if (this.handlerTable != null)
      return;
    this.handlerTable = this.BuildHandlerTable();
  }

  /// <summary>
  /// A by-ref operand is resolved to its current value to act as the field target, and the slot
  /// itself is kept in the pushed FieldOperand.
  /// </summary>
  private void StoreField(VariantValue operand)
  {
    int key = ((SingleValue) operand).GetInt32();
    FieldInfo fieldInfo = this.ResolveFieldToken(key);
    VariantValue value = this.PopValue();
    ByRefSlot slot = value as ByRefSlot;
    object target = slot == null ? value.GetBoxedValue() : this.ResolveOperand(slot).GetBoxedValue();
    this.PushValue((VariantValue) new FieldOperand(fieldInfo, target, slot));
  }

  /// <summary>
  /// Exception instances are handed to RethrowCaptured. Any other thrown object goes to
  /// ThrowObject.
  /// </summary>
  private void HandleException(object thrown)
  {
    if (thrown is Exception exception)
      this.RethrowCaptured(exception);
    this.ThrowObject(thrown);
  }

  private void ReturnFromHandler(VariantValue operand)
  {
    this.ConvertToUInt16Unsigned(false);
  }

  private void PushString(VariantValue operand)
  {
    DoubleValue source = (DoubleValue) operand;
    LocalIndexOperand localIndex = new LocalIndexOperand();
    localIndex.SetIndex(source.GetValue());
    this.PushValue((VariantValue) localIndex);
  }

  private void PushStaticDefault(VariantValue operand)
  {
    this.LoadTyped(DelegateHost.nativeIntType);
  }

  private void ThrowUnsupported2(VariantValue operand)
  {
    throw new NotSupportedException(StringTable.Get(1968683496));
  }

  private void CopyToStaticArray(VariantValue operand)
  {
    this.CopyToArray(DelegateHost.nativeIntType);
  }

  /// <summary>
  /// The value is popped in both cases. It is pushed back unchanged only when it is an instance of
  /// the resolved type.
  /// </summary>
  private void CheckCastType(VariantValue operand)
  {
    int token = ((SingleValue) operand).GetInt32();
    Type type = this.ResolveType(token, true);
    VariantValue value = this.PopValue();
    if (this.IsInstanceOf(value, type))
    {
      this.PushValue(value);
    }
    else
    {
      throw new InvalidCastException();
    }
  }

  private void PushBooleanResult(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    SingleValue result = new SingleValue();
    result.SetInt32(this.IsGreaterThan2(left, right) ? 1 : 0);
    this.PushValue((VariantValue) result);
  }

  /// <summary>
  /// A branch sets pendingOffset, and the stream is moved there before the next protected step. The
  /// loop ends when halted is set, or when the end of the stream is reached with no branch pending.
  /// length is read once, before the loop.
  /// </summary>
  private void RunUntilHalted()
  {
    long length = this.reader.GetReadable().GetLength();
    while (!this.halted)
    {
      if (this.pendingOffset.HasValue)
      {
        this.reader.GetReadable().SetPosition(this.pendingOffset.Value);
        this.pendingOffset = new uint?();
      }
      this.RunProtected();
      if (this.reader.GetReadable().GetPosition() >= length && !this.pendingOffset.HasValue)
        break;
    }
  }

  /// <summary>
  /// Unchecked narrowing keeps the low 16 bits and sign-extends them. 40000 becomes -25536 and is
  /// pushed as an Int32.
  /// </summary>
  private void ConvertToInt16(bool checkOverflow)
  {
    VariantValue value = this.PopValue();
    int kind = value.GetKind();
    short result;
    switch (kind)
    {
      case 10:
        if (checkOverflow)
        {
          result = checked ((short) ((DecimalValue) value).GetInt64());
          break;
        }
        result = (short) ((DecimalValue) value).GetInt64();
        break;
      case 14:
        if (checkOverflow)
        {
          result = checked ((short) ((SingleValue) value).GetInt32());
          break;
        }
        result = (short) ((SingleValue) value).GetInt32();
        break;
      case 17:
        if (checkOverflow)
        {
          result = checked ((short) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue()));
          break;
        }
        result = (short) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue());
        break;
      case 18:
        if (checkOverflow)
        {
          result = checked ((short) ((TimeSpanValue) value).GetDouble());
          break;
        }
        result = (short) ((TimeSpanValue) value).GetDouble();
        break;
      default:
        throw new InvalidOperationException();
    }
    SingleValue converted = new SingleValue();
    converted.SetInt32((int) result);
    this.PushValue((VariantValue) converted);
  }

  /// <summary>
  /// The declaring type's static constructor runs before the body executes. A declaring type that
  /// throws InvalidOperationException while resolving is skipped.
  /// </summary>
  private object InvokeEntryPoint(Stream stream, int offset, object[] arguments, Type[] typeArguments, Type[] methodArguments, object[] state)
  {
    this.inputStream = stream;
    this.InitializeReader(stream, (long) offset, (string) null);
    if (this.entryInfo.HasDeclaringType())
    {
      Type type;
      try
      {
        type = this.ResolveType(this.entryInfo.GetDeclaringTypeToken(), false);
      }
      catch (InvalidOperationException)
      {
        type = (Type) null;
      }
      if ((object) type != null)
        RuntimeHelpers.RunClassConstructor(type.TypeHandle);
    }
    return this.Execute(arguments, typeArguments, methodArguments, state);
  }

  private static bool IsTracingEnabled()
  {
    return false;
  }

  /// <summary>
  /// Unchecked narrowing keeps the low 8 bits, so 300 becomes 44, zero-extended into the pushed
  /// Int32.
  /// </summary>
  private void ConvertToByte(bool checkOverflow)
  {
    VariantValue value = this.PopValue();
    int kind = value.GetKind();
    byte result;
    switch (kind)
    {
      case 10:
        if (checkOverflow)
        {
          result = checked ((byte) ((DecimalValue) value).GetInt64());
          break;
        }
        result = (byte) ((DecimalValue) value).GetInt64();
        break;
      case 14:
        if (checkOverflow)
        {
          result = checked ((byte) ((SingleValue) value).GetInt32());
          break;
        }
        result = (byte) ((SingleValue) value).GetInt32();
        break;
      case 17:
        if (checkOverflow)
        {
          result = checked ((byte) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue()));
          break;
        }
        result = (byte) Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue());
        break;
      case 18:
        if (checkOverflow)
        {
          result = checked ((byte) ((TimeSpanValue) value).GetDouble());
          break;
        }
        result = (byte) ((TimeSpanValue) value).GetDouble();
        break;
      default:
        throw new InvalidOperationException();
    }
    SingleValue converted = new SingleValue();
    converted.SetInt32((int) result);
    this.PushValue((VariantValue) converted);
  }

  /// <summary>
  /// Module-token fields are never marked cacheable, unlike module-token methods. Fields of generic
  /// declaring types are not cacheable either.
  /// </summary>
  private FieldInfo ResolveFieldInfo(int token, ExceptionHandlerInfo info, ref bool cacheable)
  {
    if (info.GetTokenKind() == 0)
    {
      cacheable = false;
      return this.module.ResolveField(info.GetToken());
    }
    Type type = this.ResolveType(((FieldReference) info.GetReference()).GetDeclaringType().GetToken(), false);
    if (type.IsGenericType)
      cacheable = false;
    BindingFlags flags = this.GetBindingFlags(((FieldReference) info.GetReference()).IsStatic());
    return type.GetField(((FieldReference) info.GetReference()).GetName(), flags);
  }

  private bool IsCompatibleType(Type type, ExceptionHandlerInfo info)
  {
    SwitchInstruction reference = (SwitchInstruction) info.GetReference();
    // An open generic parameter matches only a null reference or a reference that is itself a
    // generic parameter. It is never compared by resolving the token.
    if (TypeHelper.StripModifiers(type).IsGenericParameter)
    {
      return reference == null || reference.IsGenericParameter();
    }
    Type resolved = this.ResolveType(info.GetToken(), false);
    return TypeCompatibility.AreCompatible(type, resolved);
  }

  private void PushDefaultByte(VariantValue operand)
  {
    this.LoadTyped(typeof (byte));
  }

  /// <summary>
  /// Returns one compiled invoker per MethodKey and builds each stub at most once at a time per
  /// method. entryCache holds finished stubs. invokeCache only marks a MethodBase whose stub is
  /// being built, so other threads wait for that build instead of compiling a duplicate.
  /// </summary>
  private DelegateHost.InvokeHandler GetOrCreateInvoker(DelegateHost.MethodKey key)
  {
    Dictionary<DelegateHost.MethodKey, DelegateHost.InvokeHandler> cache = this.entryCache;
    Monitor.Enter((object) cache);
    DelegateHost.InvokeHandler handler;
    try
    {
      this.entryCache.TryGetValue(key, out handler);
    }
    finally
    {
      Monitor.Exit((object) cache);
    }
    if (handler != null)
      return handler;
    MethodBase methodBase = key.GetMethod();
    Dictionary<MethodBase, object> pending = this.invokeCache;
    Monitor.Enter((object) pending);
    try
    {
      // Waits while another thread holds the marker for this method. Monitor.Wait releases the
      // lock and wakes on the PulseAll in the finally below.
      while (this.invokeCache.ContainsKey(methodBase))
        Monitor.Wait((object) this.invokeCache);
      this.invokeCache[methodBase] = (object) null;
    }
    finally
    {
      Monitor.Exit((object) pending);
    }
    try
    {
      // Looks again after taking the marker, because the thread we waited for may already have
      // stored a stub for this key.
      cache = this.entryCache;
      Monitor.Enter((object) cache);
      try
      {
        this.entryCache.TryGetValue(key, out handler);
      }
      finally
      {
        Monitor.Exit((object) cache);
      }
      if (handler == null)
      {
        handler = this.CreateInvokeStub(methodBase, key.GetIsVirtual());
        cache = this.entryCache;
        Monitor.Enter((object) cache);
        try
        {
          this.entryCache[key] = handler;
        }
        finally
        {
          Monitor.Exit((object) cache);
        }
      }
      return handler;
    }
    finally
    {
      // Always runs, even when CreateInvokeStub throws. Without it the marker would stay in place
      // and every later caller for this method would wait forever.
      pending = this.invokeCache;
      Monitor.Enter((object) pending);
      try
      {
        this.invokeCache.Remove(methodBase);
        Monitor.PulseAll((object) this.invokeCache);
      }
      finally
      {
        Monitor.Exit((object) pending);
      }
    }
  }

  private void Duplicate2(VariantValue operand)
  {
    this.PushValue(operand);
  }

  private void ApplyArithmetic(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    this.PushValue(this.Arithmetic(left, right, false));
  }

  private void ApplyUnary(VariantValue operand)
  {
    VariantValue value = this.PopValue();
    this.PushValue(this.UnaryOperation(value));
  }

  /// <summary>
  /// An integer divisor of zero throws DivideByZeroException. Unsigned mode reinterprets the bits,
  /// so -1 % 10 gives 5.
  /// </summary>
  private static VariantValue RemainderInt64(VariantValue left, VariantValue right, bool unsigned)
  {
    if (!unsigned)
    {
      long dividend = ((DecimalValue) left).GetInt64();
      long divisor = ((DecimalValue) right).GetInt64();
      DecimalValue signedResult = new DecimalValue();
      signedResult.SetInt64(dividend % divisor);
      return (VariantValue) signedResult;
    }
    ulong unsignedDividend = (ulong) ((DecimalValue) left).GetInt64();
    ulong unsignedDivisor = (ulong) ((DecimalValue) right).GetInt64();
    DecimalValue unsignedResult = new DecimalValue();
    unsignedResult.SetInt64((long) (unsignedDividend % unsignedDivisor));
    return (VariantValue) unsignedResult;
  }

  /// <summary>
  /// Kind 14 is zero-extended through uint, so -1 becomes 0xFFFFFFFF rather than all ones.
  /// </summary>
  private void ConvertToNativeInt2(VariantValue operand)
  {
    VariantValue value = this.PopValue();
    int kind = value.GetKind();
    UIntPtr uintPtr;
    switch (kind)
    {
      case 10:
        uintPtr = new UIntPtr((ulong) ((DecimalValue) value).GetInt64());
        break;
      case 14:
        uintPtr = new UIntPtr((uint) ((SingleValue) value).GetInt32());
        break;
      case 17:
        uintPtr = new UIntPtr(Convert.ToUInt64((object) ((DateTimeValue) value).GetEnumValue()));
        break;
      case 18:
        uintPtr = new UIntPtr((ulong) ((TimeSpanValue) value).GetDouble());
        break;
      default:
        throw new InvalidOperationException();
    }
    UIntPtrValue converted = new UIntPtrValue();
    converted.SetValue(uintPtr);
    this.PushValue((VariantValue) converted);
  }

  private void StoreByRef(VariantValue operand)
  {
    this.StoreThroughReference();
  }

  /// <summary>
  /// kind selects the width read from the stream, and 12 yields null without consuming bytes. Kind
  /// 2 is an Int32 count followed by that many Int32 items. A count of 0 gives an empty array, and
  /// a negative count throws OverflowException when the array is allocated.
  /// </summary>
  private VariantValue ReadConstant(BodyReader reader, int kind)
  {
    switch (kind)
    {
      case 12:
        return (VariantValue) null;
      case 9:
        ShortValue shortValue = new ShortValue();
        shortValue.SetValue(reader.ReadByteValue());
        return (VariantValue) shortValue;
      case 10:
      case 11:
        SingleValue intValue = new SingleValue();
        intValue.SetInt32(reader.ReadInt32());
        return (VariantValue) intValue;
      case 5:
        DecimalValue longValue = new DecimalValue();
        longValue.SetInt64(reader.ReadInt64());
        return (VariantValue) longValue;
      case 3:
      case 4:
        Int16Value int16Value = new Int16Value();
        int16Value.SetValue(reader.ReadInt16());
        return (VariantValue) int16Value;
      case 0:
      case 8:
        DoubleValue operandValue = new DoubleValue();
        operandValue.SetValue(reader.ReadValue());
        return (VariantValue) operandValue;
      case 1:
        GuidValue guidValue = new GuidValue();
        guidValue.SetValue(reader.ReadGuid());
        return (VariantValue) guidValue;
      case 6:
        TimeSpanValue doubleValue = new TimeSpanValue();
        doubleValue.SetDouble(reader.ReadDouble());
        return (VariantValue) doubleValue;
      case 7:
        UInt32Value uintValue = new UInt32Value();
        uintValue.SetUInt32(reader.ReadUInt32());
        return (VariantValue) uintValue;
      case 2:
        int count = reader.ReadInt32();
        SingleValue[] items = new SingleValue[count];
        for (int index = 0; index < count; ++index)
        {
          SingleValue item = new SingleValue();
          item.SetInt32(reader.ReadInt32());
          items[index] = item;
        }
        ArrayValue arrayValue = new ArrayValue();
        arrayValue.SetItems(items);
        return (VariantValue) arrayValue;
      default:
        throw new Exception(StringTable.Get(1968683609));
    }
  }

  private static string BuildErrorMessage(string first, string second)
  {
    return string.Format(StringTable.Get(1968684725), (object) first, (object) second) + Environment.NewLine + Environment.NewLine + string.Format(StringTable.Get(1968684696), (object) typeof (DelegateHost).Assembly.FullName) + StringTable.Get(1968684570);
  }

  /// <summary>
  /// An integer divisor of zero throws DivideByZeroException. In unsigned mode -1 / 2 gives
  /// 9223372036854775807, which is long.MaxValue.
  /// </summary>
  private static VariantValue DivideInt64(VariantValue left, VariantValue right, bool unsigned)
  {
    if (!unsigned)
    {
      long dividend = ((DecimalValue) left).GetInt64();
      long divisor = ((DecimalValue) right).GetInt64();
      DecimalValue signedResult = new DecimalValue();
      signedResult.SetInt64(dividend / divisor);
      return (VariantValue) signedResult;
    }
    ulong unsignedDividend = (ulong) ((DecimalValue) left).GetInt64();
    ulong unsignedDivisor = (ulong) ((DecimalValue) right).GetInt64();
    DecimalValue unsignedResult = new DecimalValue();
    unsignedResult.SetInt64((long) (unsignedDividend / unsignedDivisor));
    return (VariantValue) unsignedResult;
  }

  /// <summary>
  /// Pops in reverse push order: value first, then index, then array.
  /// </summary>
  private void CopyToArray(Type elementType)
  {
    object value = this.PopValue().GetBoxedValue();
    long index = this.ReadIndex();
    Array array = (Array) this.PopValue().GetBoxedValue();
    this.SetArrayElement(elementType, value, index, array);
  }

  private void LoadValueOf(VariantValue operand)
  {
    VariantValue value = this.PopValue();
    this.PushValue(this.BitwiseNot(value));
  }

  /// <summary>
  /// Branches only when the comparison is false. Kind 18 on the left uses IsGreaterThan2 and every
  /// other kind uses IsGreaterThan.
  /// </summary>
  private void BranchIfNotCondition(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    bool flag;
    if (left.GetKind() == 18)
      flag = this.IsGreaterThan2(left, right);
    else
      flag = this.IsGreaterThan(left, right);
    if (flag)
      return;
    uint target = ((UInt32Value) operand).GetUInt32();
    this.SetPendingOffset(target);
  }

  /// <summary>
  /// A shift count of kind 14 is used with C# shift semantics: only the low 5 bits count for Int32
  /// and the low 6 bits for Int64. 1 &lt;&lt; 33 on an Int32 gives 2.
  /// </summary>
  private VariantValue ShiftLeft(VariantValue left, VariantValue right)
  {
    if (left.GetKind() == 14)
    {
      if (right.GetKind() == 14)
      {
        int value = ((SingleValue) left).GetInt32();
        int shift = ((SingleValue) right).GetInt32();
        int shifted = value << shift;
        SingleValue result = new SingleValue();
        result.SetInt32(shifted);
        return (VariantValue) result;
      }
      if (right.GetKind() == 17)
      {
        VariantValue first = left;
        SingleValue converted = new SingleValue();
        converted.SetInt32(Convert.ToInt32(right.GetBoxedValue()));
        return this.ShiftLeft(first, (VariantValue) converted);
      }
    }
    if (left.GetKind() == 10)
    {
      if (right.GetKind() == 14)
      {
        long value = ((DecimalValue) left).GetInt64();
        int shift = ((SingleValue) right).GetInt32();
        long shifted = value << shift;
        DecimalValue result = new DecimalValue();
        result.SetInt64(shifted);
        return (VariantValue) result;
      }
      if (right.GetKind() == 17)
      {
        VariantValue first = left;
        SingleValue converted = new SingleValue();
        converted.SetInt32(Convert.ToInt32(right.GetBoxedValue()));
        return this.ShiftLeft(first, (VariantValue) converted);
      }
    }
    if (left.GetKind() == 17)
    {
      Type underlyingType = Enum.GetUnderlyingType(left.GetBoxedValue().GetType());
      if (underlyingType == typeof (long) || underlyingType == typeof (ulong))
      {
        DecimalValue widened = new DecimalValue();
        widened.SetInt64(Convert.ToInt64(left.GetBoxedValue()));
        return this.ShiftLeft((VariantValue) widened, right);
      }
      SingleValue converted = new SingleValue();
      converted.SetInt32(Convert.ToInt32(left.GetBoxedValue()));
      return this.ShiftLeft((VariantValue) converted, right);
    }
    throw new InvalidOperationException();
  }

  /// <summary>
  /// Branches only when CompareLessThan returns false for the popped pair.
  /// </summary>
  private void BranchUnlessEqual(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    if (this.CompareLessThan(this.PopValue(), right))
      return;
    uint target = ((UInt32Value) operand).GetUInt32();
    this.SetPendingOffset(target);
  }

  [DebuggerNonUserCode]
  private MethodBase ResolveMethodBase(int token, ExceptionHandlerInfo info)
  {
    // The whole lookup runs under the cache lock. Nested ResolveType calls on the same thread
    // re-enter it, because Monitor locks are reentrant. The TryGetValue check under the same lock
    // keeps Add from seeing a duplicate key.
    lock (DelegateHost.constantCache)
    {
      bool cacheable = true;
      if (DelegateHost.constantCache.TryGetValue(token, out var cached))
        return (MethodBase) cached;
      if (info.GetTokenKind() == 0)
      {
        MethodBase methodBase = this.module.ResolveMethod(info.GetToken());
        DelegateHost.constantCache.Add(token, (object) methodBase);
        return methodBase;
      }
      CallInstruction call = (CallInstruction) info.GetReference();
      // Generic method instances depend on per-call type arguments, so they are returned without
      // being cached.
      if (call.IsGenericMethod())
        return (MethodBase) this.ResolveGenericMethod(call);
      Type declaringType = this.ResolveType(call.GetDeclaringType().GetToken(), false);
      Type returnType = this.ResolveType(call.GetReturnType().GetToken(), true);
      Type[] parameterTypes = new Type[call.GetParameterTypes().Length];
      for (int index = 0; index < parameterTypes.Length; ++index)
        parameterTypes[index] = this.ResolveType(call.GetParameterTypes()[index].GetToken(), true);
      // A member of a generic declaring type is resolved again on each call, since its closed type
      // can differ between calls.
      if (declaringType.IsGenericType)
        cacheable = false;
      if (call.GetName() == StringTable.Get(1968683781))
      {
        ConstructorInfo constructorInfo = declaringType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, (Binder) null, CallingConventions.Any, parameterTypes, (ParameterModifier[]) null);
        if (constructorInfo == (ConstructorInfo) null)
          throw new Exception();
        if (cacheable)
          DelegateHost.constantCache.Add(token, (object) constructorInfo);
        return (MethodBase) constructorInfo;
      }
      BindingFlags flags = this.GetBindingFlags(call.IsStatic());
      MethodInfo methodInfo = (MethodInfo) null;
      try
      {
        methodInfo = declaringType.GetMethod(call.GetName(), flags, (Binder) null, CallingConventions.Any, parameterTypes, (ParameterModifier[]) null);
      }
      catch (AmbiguousMatchException)
      {
        // Falls back to an exact match when overloads are ambiguous. Name, return type and every
        // parameter type must be the same Type instance. The first candidate that matches wins.
        MethodInfo[] candidates = declaringType.GetMethods(flags);
        foreach (MethodInfo candidate in candidates)
        {
          if (!(candidate.Name != call.GetName()) && !((object) candidate.ReturnType != (object) returnType))
          {
            ParameterInfo[] parameters = candidate.GetParameters();
            if (parameters.Length == parameterTypes.Length)
            {
              bool mismatch = false;
              for (int index = 0; index < parameterTypes.Length; ++index)
              {
                if ((object) parameters[index].ParameterType != (object) parameterTypes[index])
                {
                  mismatch = true;
                  break;
                }
              }
              if (!mismatch)
              {
                methodInfo = candidate;
                break;
              }
            }
          }
        }
      }
      if ((MethodInfo) null == methodInfo)
        throw new Exception(string.Format(StringTable.Get(1968684907), (object) declaringType.Name, (object) call.GetName()));
      if (cacheable)
        DelegateHost.constantCache.Add(token, (object) methodInfo);
      return (MethodBase) methodInfo;
    }
  }

  private void PushDefaultInt64(VariantValue operand)
  {
    this.LoadArrayElement(typeof (long));
  }

  private void ComputeRelation(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    this.PushValue(this.Multiply(left, right, true, false));
  }

  /// <summary>
  /// When a name is given, the offset argument is ignored and replaced by the value read for that
  /// name. The lock covers the seek and all reads, which must follow the stream layout in this
  /// order: method body, exception clauses, code bytes.
  /// </summary>
  private void InitializeReader(Stream stream, long offset, string name)
  {
    int bufferSize = this.GetBufferSize();
    BufferedReadable readable = new BufferedReadable(stream, bufferSize);
    this.activeReader = new BodyReader((IReadable) readable);
    if (name != null)
      offset = this.ReadStreamLength(name);
    IReadable source = this.activeReader.GetReadable();
    lock (source)
    {
      source.Seek(offset, 0);
      this.NoOp(this.activeReader);
      this.entryInfo = this.ReadMethodBody(this.activeReader);
      this.exceptionClauses = this.ReadExceptionClauses(this.activeReader);
      this.codeBytes = this.ReadBytes(this.activeReader);
    }
    this.SortMethods();
  }

  private void ApplyCheckedArithmetic(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    this.PushValue(this.Arithmetic(left, right, true));
  }

  private void PushDefaultSingle(VariantValue operand)
  {
    this.LoadArrayElement(typeof (float));
  }

  /// <summary>
  /// Fails when there is no pending thrown value to rethrow.
  /// </summary>
  private void RethrowPendingException(VariantValue operand)
  {
    if (this.currentValue == null)
      throw new InvalidOperationException();
    this.HandleException(this.currentValue);
  }

  private static Exception CreateFieldAccessError(string fieldName, string typeName)
  {
    return (Exception) new FieldAccessException(DelegateHost.BuildErrorMessage(string.Format(StringTable.Get(1968683853), (object) fieldName), string.Format(StringTable.Get(1968682472), (object) typeName)));
  }

  private void ReturnFromMethod(VariantValue operand)
  {
    this.ConvertToSByte(false);
  }

  private void ApplyRemainder(VariantValue operand)
  {
    VariantValue right = this.PopValue();
    VariantValue left = this.PopValue();
    this.PushValue(this.Remainder(left, right, false));
  }

  private void PopOperand(VariantValue operand)
  {
    this.PopValue();
  }

  /// <summary>
  /// Small call counts go through reflection. A cached stub is used after repeated calls or when
  /// reflection cannot make the call. When DebugOptions.IsSupported is false, reflection is always
  /// used.
  /// </summary>
  private object InvokeMethod(MethodBase method, object target, object[] arguments, bool isVirtual)
  {
    if (!DelegateHost.DebugOptions.IsSupported)
      return this.InvokeDirect(method, target, arguments);
    DelegateHost.MethodKey key = new DelegateHost.MethodKey(method, isVirtual);
    DelegateHost.InvokeHandler handler = this.FindInvoker(key);
    if (handler == null)
    {
      Dictionary<MethodBase, int> counts = this.callCounts;
      Monitor.Enter((object) counts);
      bool useStub;
      try
      {
        counts.TryGetValue(method, out int count);
        // The count is stored after each reflective call, so calls 1 to 50 use reflection. On the
        // 51st the stored count is 50 and a stub is built.
        useStub = count >= 50;
        if (!useStub)
          this.callCounts[method] = count + 1;
      }
      finally
      {
        Monitor.Exit((object) counts);
      }
      // A stub is forced for a non-virtual call of an instance method with a null target, which
      // MethodBase.Invoke would reject. It is also forced when RequiresStub says so, or for a
      // VarArgs calling convention.
      if (!(useStub || !isVirtual && target == null && !method.IsStatic && !method.IsConstructor || RequiresStub(method) || (method.CallingConvention & CallingConventions.Any) == CallingConventions.VarArgs))
        return this.InvokeDirect(method, target, arguments);
      handler = this.GetOrCreateInvoker(key);
      // The counter is dropped once the method has a stub, so the dictionary does not keep entries
      // for methods that no longer need counting.
      lock (counts)
        this.callCounts.Remove(method);
    }
    return handler(target, arguments);
  }

  private void PushZeroInt32(VariantValue operand)
  {
    SingleValue zero = new SingleValue();
    zero.SetInt32(0);
    this.PushValue((VariantValue) zero);
  }

  private void PushConstant(VariantValue operand)
  {
    this.PushValue(this.Locals[2].Clone());
  }

  /// <summary>
  /// A null exception dispatches a normal leave to the target offset.
  /// </summary>
  private void LeaveTry(VariantValue operand)
  {
    uint target = ((UInt32Value) operand).GetUInt32();
    this.DispatchEvent((Exception) null, target);
  }

  private void EndCatchBlock(VariantValue operand)
  {
    this.ConvertToNativeInt(false);
  }

  /// <summary>
  /// Count-prefixed: ReadCount gives the number of entries that follow.
  /// </summary>
  private ParameterDescriptor[] ReadExceptionClauses2(BodyReader reader)
  {
    ParameterDescriptor[] descriptors = new ParameterDescriptor[(int) reader.ReadCount()];
    for (int index = 0; index < descriptors.Length; ++index)
      descriptors[index] = (ParameterDescriptor) this.CreateHandler(reader);
    return descriptors;
  }

  /// <summary>
  /// Both ends are inclusive, so start 10 with length 5 covers 10 to 15. start + length is computed
  /// in uint and wraps if it exceeds uint.MaxValue.
  /// </summary>
  private bool IsInRange(long value, uint start, uint length)
  {
    return value >= (long) start && value <= (long) (start + length);
  }

  private void PushDefaultSByte(VariantValue operand)
  {
    this.LoadArrayElement(typeof (sbyte));
  }

  /// <summary>
  /// Constructors create a new object through Activator, non-public ones included, and target is
  /// not used. Other members are called through reflection.
  /// </summary>
  private object InvokeDirect(MethodBase method, object target, object[] arguments)
  {
    if (method.IsConstructor)
      return Activator.CreateInstance(method.DeclaringType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, (Binder) null, arguments, (CultureInfo) null);
    return method.Invoke(target, arguments);
  }

  /// <summary>
  /// After the first exception is dispatched with target 0, execution resumes once. An exception
  /// thrown from the resumed run leaves this method.
  /// </summary>
  private void RunWithErrorHandling()
  {
    try
    {
      this.RunUntilHalted();
    }
    catch (Exception ex)
    {
      this.DispatchEvent(ex, 0U);
      this.RunUntilHalted();
    }
  }
}
