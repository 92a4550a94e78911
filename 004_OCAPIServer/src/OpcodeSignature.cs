namespace OCAPIServer
{
    // The opcodes of the Dipole requests; a request's uFuncID is handed to the kernel as it is, so none is named here.
    public class OpcodeSignature
    {
        public enum EOpcode
        {
        }
    }
}
