// Part of a stand-in for the multiplayer framework the mod is built on, written from the project's callers.
namespace BraviLor.Api.Attributes;

/// <summary>Something that receives the pointers the game hands over for it.</summary>
public interface INativeBindable<TBinding>
{
    void BindNative(TBinding binding);
}
