// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Interop.Registry;

/// <summary>A type the game knows by a class id that the interop registry assigns.</summary>
public interface IInteropType
{
    int GetClassId();
}
