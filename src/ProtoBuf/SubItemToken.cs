namespace ProtoBuf
{
    /// <summary>
    /// Represents a placeholder for a sub-item in the underlying stream.
    /// </summary>
    /// <remarks>Note that a token is only valid within the scope of the <see cref="ProtoWriter"/> instance that created it.
    /// No assumption of validity should be made if the <see cref="ProtoWriter"/> is recycled.</remarks>
    public struct SubItemToken
    {
        internal readonly int value;

        /// <summary>
        /// Internal, so only this assembly creates tokens; default(SubItemToken) still holds value
        /// zero.
        /// </summary>
        internal SubItemToken(int value)
        {
            this.value = value;
        }
    }
}
