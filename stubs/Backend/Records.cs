// Stand-in for the company backend (see README.md): what the stand-in server received, kept in
// memory so a host or a test can look at the quotes and uploads the application really sent.
using System.Collections.Generic;

namespace Backend
{
    /// <summary>One POST /api/proposal_data that was accepted.</summary>
    public sealed class ProposalRecord
    {
        /// <summary>The id the server answered with (1, 2, 3...).</summary>
        public int Id { get; internal set; }

        /// <summary>The "Proposalid" request header ("" when absent).</summary>
        public string ProposalId { get; internal set; }

        /// <summary>The request body as sent (a JSON array of quote elements).</summary>
        public string Body { get; internal set; }

        /// <summary>The user the bearer token was issued to.</summary>
        public string User { get; internal set; }
    }

    /// <summary>One POST /api/upload that was accepted.</summary>
    public sealed class UploadRecord
    {
        /// <summary>The plain form fields (name -> value), e.g. "entity" and "entity_id".</summary>
        public Dictionary<string, string> Fields { get; internal set; }

        /// <summary>The file name the client gave for the "file" part.</summary>
        public string FileName { get; internal set; }

        /// <summary>The Content-Type of the "file" part ("" when absent).</summary>
        public string FileContentType { get; internal set; }

        /// <summary>The bytes of the "file" part.</summary>
        public byte[] FileBytes { get; internal set; }

        /// <summary>Where the file was written on disk (under <see cref="BackendServer.UploadDir"/>).</summary>
        public string SavedPath { get; internal set; }

        /// <summary>The user the bearer token was issued to.</summary>
        public string User { get; internal set; }
    }
}
