// Stand-in for the PlayFab SDK's entity models (the 2018 SDK's EntityAPI): entity keys and the file listing.
using System.Collections.Generic;

namespace PlayFab.EntityModels
{
	/// <summary>The kinds of entity that the service knows.</summary>
	public enum EntityTypes
	{
		title,
		master_player_account,
		title_player_account,
		character,
		group,
		service
	}

	public class EntityKey
	{
		public string Id { get; set; }
		public EntityTypes? Type { get; set; }
	}

	public class GetFilesRequest
	{
		public EntityKey Entity { get; set; }
	}

	public class GetFilesResponse
	{
		/// <summary>The entity's files by file name.</summary>
		public Dictionary<string, GetFileMetadata> Metadata { get; set; }
	}

	public class GetFileMetadata
	{
		public string FileName { get; set; }
		public string DownloadUrl { get; set; }
		/// <summary>The MD5 hex of the contents, wrapped in quote characters.</summary>
		public string Checksum { get; set; }
		public int Size { get; set; }
	}
}
