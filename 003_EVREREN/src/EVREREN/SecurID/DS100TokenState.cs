/*
 * Token states with implicit values 0 to 10, where Unprovisioned is the default; inserting a
 * member shifts every later value.
 */
namespace EVREREN.SecurID;
public enum DS100TokenState
{
    Unprovisioned, 
    NextState, 
    ClientHello, 
    ServerHello, 
    ClientNonce, 
    ServerFinished,
    ClientStatus,
    ServerStatus,
    Provisioned,
    InitToken,
    ProvisionedPending
}
