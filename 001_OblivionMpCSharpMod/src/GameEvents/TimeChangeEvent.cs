using System.ComponentModel;
using LiteNetLib.Utils;
using BraviLor.Api.Idents;
using BraviLor.Api.Interop.Registry;
using BraviLor.Api.Mapping.Tags;
using BraviLor.Api.Multiplayer.Generators;
using BraviLor.Api.Serialization;

namespace OblivionMpCSharpMod.GameEvents;

/// <summary>
/// Game time is on the server like weather, the game has no network code for it and a save load
/// brings its own clock overriding whatever it was.
/// </summary>
[InteropType]
[EditorBrowsable(EditorBrowsableState.Never)]
[DeriveINetSerializable(SerializableMode.HandwrittenImplementation)]
public partial struct TimeChangeEvent : IAlwaysPropagatesToEcsOnly
{
    public AreaId AreaId;

    public float GameHour;
    public float GameDaysPassed;
    public float TimeScale;

    public TimeChangeEvent(AreaId areaId, float gameHour, float gameDaysPassed, float timeScale)
    {
        AreaId = areaId;
        GameHour = gameHour;
        GameDaysPassed = gameDaysPassed;
        TimeScale = timeScale;
    }

    /// <summary>
    /// Field order here is the wire format and must match Deserialize exactly.
    /// </summary>
    public void Serialize(NetDataWriter writer)
    {
        // AreaId goes first, so a reader knows which area's clock the floats that follow belong
        // to.
        AreaId.Serialize(writer);
        writer.Put(GameHour);
        writer.Put(GameDaysPassed);
        writer.Put(TimeScale);
    }

    public void Deserialize(NetDataReader reader)
    {
        // Reads back in the same order Serialize wrote; reordering either side corrupts every
        // later field.
        AreaId.Deserialize(reader);
        GameHour = reader.GetFloat();
        GameDaysPassed = reader.GetFloat();
        TimeScale = reader.GetFloat();
    }
}
