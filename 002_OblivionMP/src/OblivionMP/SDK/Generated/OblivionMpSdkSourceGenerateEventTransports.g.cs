using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using System.Runtime.CompilerServices;

using Friflo.Engine.ECS;

using OblivionMP.SDK.Common;
using OblivionMP.SDK.Common.Events;
using OblivionMP.SDK.Events;
using OblivionMP.SDK.Events.Bridges;
using OblivionMP.SDK.Values;

using OblivionMpCSharpMod;

using BraviLor.Relay.Common.Oblivion;
using BraviLor.SDK.Attributes;
using BraviLor.SDK.Events;

namespace OblivionMP.SDK.Generated
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class ScriptTriggerEnteredEventHandlers : INetworkedEventHandlers<ScriptTriggerEnteredEvent>
    {
        private readonly ScriptEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public ScriptTriggerEnteredEventHandlers(ScriptEventsBridge scriptEventsBridge)
        {
            _infrastructure = scriptEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref ScriptTriggerEnteredEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.BeforeApply:
                    if (!context.IsRaisingClient) _infrastructure.ReplayTriggerEntered(in networkEvent);
                    break;
                case Stage.AfterApply:
                    if (context.CancellationReason is ScriptEventReject triggerEnteredRejectReason)
                        _infrastructure.OnTriggerEnteredRejected(in networkEvent, triggerEnteredRejectReason, context);
            
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class ScriptTriggerLeftEventHandlers : INetworkedEventHandlers<ScriptTriggerLeftEvent>
    {
        private readonly ScriptEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public ScriptTriggerLeftEventHandlers(ScriptEventsBridge scriptEventsBridge)
        {
            _infrastructure = scriptEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref ScriptTriggerLeftEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.BeforeApply:
                    if (!context.IsRaisingClient) _infrastructure.ReplayTriggerLeft(in networkEvent);
                    break;
                case Stage.AfterApply:
                    if (context.CancellationReason is ScriptEventReject triggerLeftRejectReason)
                        _infrastructure.OnTriggerLeftRejected(in networkEvent, triggerLeftRejectReason, context);
            
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class ScriptVariablesChangeEventHandlers : INetworkedEventHandlers<ScriptVariablesChangeEvent>
    {
        private readonly RefStateEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public ScriptVariablesChangeEventHandlers(RefStateEventsBridge refStateEventsBridge)
        {
            _infrastructure = refStateEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref ScriptVariablesChangeEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Cooldown:
                    if (context.CancellationReason is ScriptVariablesChangeReject scriptVariablesChangeRejectReason)
                        _infrastructure.OnScriptVariablesChangeRejected(in networkEvent,
                            scriptVariablesChangeRejectReason, context);
            
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class SequenceChangeEventHandlers : INetworkedEventHandlers<SequenceChangeEvent>
    {
        private readonly RefStateEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public SequenceChangeEventHandlers(RefStateEventsBridge refStateEventsBridge)
        {
            _infrastructure = refStateEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref SequenceChangeEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Cooldown:
                    if (context.CancellationReason is SequenceChangeReject sequenceChangeRejectReason)
                        _infrastructure.OnSequenceChangeRejected(in networkEvent, sequenceChangeRejectReason, context);
            
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class ShieldBashEventHandlers : INetworkedEventHandlers<ShieldBashEvent>
    {
        private readonly CharacterEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public ShieldBashEventHandlers(CharacterEventsBridge characterEventsBridge)
        {
            _infrastructure = characterEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref ShieldBashEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Network:
                    if (!context.IsRaisingClient) _infrastructure.ReplayShieldBash(in networkEvent);
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class SpellCastEventHandlers : INetworkedEventHandlers<SpellCastEvent>
    {
        private readonly CharacterEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public SpellCastEventHandlers(CharacterEventsBridge characterEventsBridge)
        {
            _infrastructure = characterEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref SpellCastEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Network:
                    if (!context.IsRaisingClient) _infrastructure.ReplaySpellCast(in networkEvent);
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class SpellReleaseCastEventHandlers : INetworkedEventHandlers<SpellReleaseCastEvent>
    {
        private readonly CharacterEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public SpellReleaseCastEventHandlers(CharacterEventsBridge characterEventsBridge)
        {
            _infrastructure = characterEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref SpellReleaseCastEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Network:
                    if (!context.IsRaisingClient) _infrastructure.ReplaySpellReleaseCast(in networkEvent);
                    break;
            }
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [CompilerGenerated]
    internal sealed class UndockEventHandlers : INetworkedEventHandlers<UndockEvent>
    {
        private readonly CharacterEventsBridge _infrastructure;
        public string Mod => "OblivionMP.SDK";
        public IReadOnlyList<string> After { get; }

        public UndockEventHandlers(CharacterEventsBridge characterEventsBridge)
        {
            _infrastructure = characterEventsBridge;
            After = Array.Empty<string>();
        }

        public void Run(Stage stage, ref UndockEvent networkEvent, EventContext context)
        {
            switch (stage)
            {
                case Stage.Network:
                    if (!context.IsRaisingClient) _infrastructure.ReplayUndock(in networkEvent);
                    break;
            }
        }
    }
}
