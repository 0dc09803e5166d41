/*
 * Decodes a revoke reply, then clears the PogoStatus host info with three nulls, whatever the
 * outcome.
 */
using BackItUp.Network.Requesting.EllemexStorage;

namespace BackItUp.Network.Requesting.Ellemex
{
    class RevokeResponse:EllemexResponse
    {
        internal override void Decode()
        {
            base.Decode();
            PogoStatus.Instance.UpdateHostInfo(null, null,null);
        }
    }
}
