/*
 * Wraps an update-manager state for a JSON response, writing it under State as the enum's integer
 * value, so the client receives a number rather than a name.
 */
using PellaLor.Common.IO.Serialization.JSON;
using PellaLor.Common.Update;

namespace PellaLor.Enterprise.Administration.Pages.Administration.Update.JSON
{
    public sealed class GetUpdateManagerStateResponse : IJSONWritableObject
    {
        private readonly UpdateManagerStateEnum _state;

        internal GetUpdateManagerStateResponse(UpdateManagerStateEnum state)
        {
            _state = state;
        }

        public void JsonSerialize(JsonWriter writer)
        {
            writer.Serialize(
                writer.CreateAttributeSerializer("State", (int)_state, true)
            );
        }
    }
}
