// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Helpers;

/// <summary>A channel for data that travels beside the networked components; the host registers it.</summary>
public class DataSideChannel
{
}
