// Stand-in for ReactiveUI.Fody (the weaver): [Reactive] auto-property setters become
// this.RaiseAndSetIfChanged(ref <backing field>, value, "Name"); [ObservableAsProperty] auto-property getters
// read the ObservableAsPropertyHelper that ToPropertyEx stores in the added field "$Name".
// Properties with a written body have no compiler backing field and are left as they are.
using System.Collections.Generic;
using System.Linq;
using Fody;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

public class ModuleWeaver : BaseModuleWeaver
{
    private MethodReference _raiseAndSetIfChanged;
    private TypeDefinition _helperType;

    public override IEnumerable<string> GetAssembliesForScanning()
    {
        yield return "ReactiveUI";
    }

    public override bool ShouldCleanReference => false;

    public override void Execute()
    {
        _raiseAndSetIfChanged = ModuleDefinition.ImportReference(FindTypeDefinition("ReactiveUI.IReactiveObjectExtensions").Methods
            .Single(m => m.Name == "RaiseAndSetIfChanged" && m.Parameters.Count == 4));
        _helperType = FindTypeDefinition("ReactiveUI.ObservableAsPropertyHelper`1");

        // Every type in the module is visited, with no check of its base type, unlike the
        // ReactiveUI.Fody weaver, which weaves only types whose base type is a ReactiveUI reactive
        // object.
        foreach (var type in ModuleDefinition.GetTypes().ToList())
        {
            foreach (var property in type.Properties.Where(p => p.HasThis))
            {
                var backingField = type.Fields.FirstOrDefault(f => f.Name == $"<{property.Name}>k__BackingField");
                if (backingField == null)
                    continue;
                if (Has(property, "ReactiveUI.Fody.Helpers.ReactiveAttribute") && property.SetMethod != null)
                    WeaveSetter(type, property, Reference(type, backingField));
                else if (Has(property, "ReactiveUI.Fody.Helpers.ObservableAsPropertyAttribute") && property.GetMethod != null)
                    WeaveGetter(type, property, Reference(type, backingField));
            }
        }
    }

    private static bool Has(PropertyDefinition property, string attribute) =>
        property.CustomAttributes.Any(a => a.AttributeType.FullName == attribute);

    /// <summary>The type as seen from its own members (Foo&lt;T&gt; for a generic Foo).</summary>
    private static TypeReference Self(TypeDefinition type) =>
        type.HasGenericParameters ? type.MakeGenericInstanceType(type.GenericParameters.ToArray()) : (TypeReference)type;

    private static FieldReference Reference(TypeDefinition type, FieldDefinition field) =>
        type.HasGenericParameters ? new FieldReference(field.Name, field.FieldType, Self(type)) : field;

    private static ILProcessor Restart(MethodDefinition method)
    {
        method.Body.Instructions.Clear();
        method.Body.Variables.Clear();
        method.Body.ExceptionHandlers.Clear();
        method.DebugInformation.SequencePoints.Clear();
        return method.Body.GetILProcessor();
    }

    private void WeaveSetter(TypeDefinition type, PropertyDefinition property, FieldReference backingField)
    {
        var raise = new GenericInstanceMethod(_raiseAndSetIfChanged);
        raise.GenericArguments.Add(Self(type));
        raise.GenericArguments.Add(property.PropertyType);

        var il = Restart(property.SetMethod);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, backingField);
        il.Emit(OpCodes.Ldarg_1);
        il.Emit(OpCodes.Ldstr, property.Name);
        il.Emit(OpCodes.Call, raise);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ret);
    }

    private void WeaveGetter(TypeDefinition type, PropertyDefinition property, FieldReference backingField)
    {
        var helperType = ModuleDefinition.ImportReference(_helperType).MakeGenericInstanceType(property.PropertyType);
        var helperField = new FieldDefinition("$" + property.Name, FieldAttributes.Private, helperType);
        type.Fields.Add(helperField);
        var valueGetter = ModuleDefinition.ImportReference(_helperType.Properties.Single(p => p.Name == "Value").GetMethod);
        var getValue = new MethodReference(valueGetter.Name, valueGetter.ReturnType, helperType) { HasThis = true };

        var il = Restart(property.GetMethod);
        var read = il.Create(OpCodes.Callvirt, getValue);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, Reference(type, helperField));
        il.Emit(OpCodes.Dup);
        il.Emit(OpCodes.Brtrue_S, read);
        il.Emit(OpCodes.Pop);
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldfld, backingField);
        il.Emit(OpCodes.Ret);
        il.Append(read);
        il.Emit(OpCodes.Ret);
    }
}
