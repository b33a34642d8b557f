/*
 * Wraps the character endpoints: list characters, create one from a name and server, and delete
 * one by id. Each method returns ApiClient's enumerator unchanged, so it must be run as a
 * coroutine, and its outcome is read in the callback.
 */
using System;
using System.Collections;

namespace Assets.Scripts.Network
{
    public static class CharacterService
    {
        /// <summary>
        /// Newtonsoft fills these fields from the response JSON, parsing the id as a Guid and the
        /// timestamp as a DateTimeOffset.
        /// </summary>
        [Serializable]
        public class CharacterData
        {
            public Guid CharacterId;
            public string AccountId;
            public string Name;
            public string Server;
            public DateTimeOffset CreatedAt;
        }

        [Serializable]
        public class CreateCharacterRequestBody
        {
            public string Name;
            public string Server;
        }

        public static IEnumerator GetMyCharacters(
            Action<ApiClient.ApiResult<CharacterData[]>> callback)
        {
            return ApiClient.Get<CharacterData[]>("characters", callback);
        }

        public static IEnumerator CreateCharacter(
            string name,
            string server,
            Action<ApiClient.ApiResult<CharacterData>> callback)
        {
            var body = new CreateCharacterRequestBody { Name = name, Server = server };
            return ApiClient.Post<CreateCharacterRequestBody, CharacterData>(
                "characters",
                body,
                callback);
        }

        public static IEnumerator DeleteCharacter(
            Guid characterId,
            Action<ApiClient.ApiResult<string>> callback)
        {
            // The Guid prints in its default hyphenated form, and the string response skips JSON
            // parsing.
            return ApiClient.Delete<string>(
                $"characters/{characterId}",
                callback);
        }
    }
}
