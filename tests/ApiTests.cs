/*
 * Checks the game's HTTP services against a server that each test starts with Serve: login either
 * stores a token or returns an error key, characters are created, listed and deleted per account,
 * requests carry the chosen language, and HTTP statuses become error keys. Setup comes from the
 * Run base through Serve, Login, Create, Call and Load. The callbacks passed to the service
 * coroutines have run by the time Call returns, since each assertion right after it reads what
 * they set.
 */
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.Core;
using Assets.Scripts.Network;
using Assets.Scripts.UserInterface.Language;
using UnityEngine;
using Xunit;

public class ApiTests : Run
{
    [Fact]
    public void LoginStoresTheTokenOrGivesTheErrorKey()
    {
        Serve();
        // Login returns the error key on failure and null on success, and a failed login leaves
        // the stored token empty.
        Assert.Equal("error_invalid_credentials", Login(password: "wrong"));
        Assert.Equal("", TokenStorage.Get());
        Assert.Null(Login());
        Assert.NotEmpty(TokenStorage.Get());
    }

    [Fact]
    public void CharactersAreCreatedListedAndDeleted()
    {
        Serve();
        // A second account makes a character first, so the listing after logging back in shows
        // that only the caller's own characters come back.
        Login("b@x.io");
        Create("Other");
        Login();
        var made = Create("Ala");
        CharacterService.CharacterData[] mine = null;
        Call(CharacterService.GetMyCharacters(r => mine = r.Data));
        Assert.Equal(("Ala", "Iscaroth"), (mine.Single().Name, mine.Single().Server));
        Assert.Equal(made.CharacterId, mine.Single().CharacterId);
        ApiClient.ApiResult<string> deleted = null;
        Call(CharacterService.DeleteCharacter(made.CharacterId, r => deleted = r));
        Assert.True(deleted.IsSuccess);
        // Deleting the same id a second time is reported as error_not_found instead of success.
        Call(CharacterService.DeleteCharacter(made.CharacterId, r => deleted = r));
        Assert.Equal("error_not_found", deleted.ErrorCode);
        Call(CharacterService.GetMyCharacters(r => mine = r.Data));
        Assert.Empty(mine);
    }

    [Fact]
    public void RequestsCarryTheChosenLanguageEnglishForAnUnknownCode()
    {
        var server = Serve();
        Load(SceneNames.MainMenu);
        var language = Object.FindFirstObjectByType<LanguageSwitcher>();
        language.SetPolish();
        Login();
        language.SetLanguage("xx");
        Login();
        // Each server log line reads method, path, status and language; only the POST lines are
        // compared, and the unknown code "xx" falls back to en on the second login.
        Assert.Equal(new[] { "POST /api/auth/login 200 pl", "POST /api/auth/login 200 en" }, server.Log.Where(l => l.StartsWith("POST")));
    }

    [Fact]
    public void ErrorKeysWithoutAnErrorBodyComeFromTheStatus()
    {
        ApiClient.ApiResult<CharacterService.CharacterData[]> result = null;
        // With no server running yet the request cannot connect; once Serve has started one, the
        // call without a login gets 401, and the error key is taken from that status.
        Call(CharacterService.GetMyCharacters(r => result = r));
        Assert.Equal("error_connection", result.ErrorCode);
        Serve();
        Call(CharacterService.GetMyCharacters(r => result = r));
        Assert.Equal((false, 401L, "error_invalid_credentials"), (result.IsSuccess, result.StatusCode, result.ErrorCode));
    }

    [Fact]
    public void StatusCodesMapToErrorKeys()
    {
        Assert.Equal("error_forbidden", HttpUtils.MapResponseCodeToErrorKey(403));
        Assert.Equal("error_not_found", HttpUtils.MapResponseCodeToErrorKey(404));
        Assert.Equal("error_server", HttpUtils.MapResponseCodeToErrorKey(500));
        // A status with no key of its own, 418 here, also gives error_server.
        Assert.Equal("error_server", HttpUtils.MapResponseCodeToErrorKey(418));
    }
}
