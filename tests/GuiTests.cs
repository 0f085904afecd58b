/*
 * Runs the game's GUI scripts on the engine stub and checks what a player would see. Each test
 * builds inactive objects, sets their fields as scene data would, and activates them. It then
 * drives frames or clicks and asserts on positions, colors, activity, text or sizes. The assembly
 * attribute runs the tests one at a time because the stub keeps its objects, time and frame count
 * in static fields.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTest {

    /// <summary>
    /// xUnit makes a new test class object for each test, so this constructor clears the engine and
    /// billing state before every test.
    /// </summary>
    public EngineTest() {

        Engine.Reset();
    }

    // An inactive object with the component, whose fields the test sets as a scene's data would before activating it.
    protected static T Make<T>(string inName) where T : Component {

        GameObject tObject = new GameObject(inName);
        tObject.SetActive(false);
        return tObject.AddComponent<T>();
    }
}

public class GuiTests : EngineTest {

    [Fact]
    public void SplashLoadsHubOnceItsDelayOfGameTimeHasPassed() {

        Splash tSplash = Make<Splash>("Splash");
        tSplash.mDelayTime = 1;
        tSplash.gameObject.SetActive(true);

        // Game time reaches 0.5 and then 1.0. At timeScale 0 the stub adds 10 × 0 = 0, so time
        // stays at 1.0 and no load is expected yet.
        Engine.RunFrame(0.5f);
        Engine.RunFrame(0.5f);
        Time.timeScale = 0;
        Engine.RunFrame(10);
        Assert.Null(Application.loadedLevelName);

        Time.timeScale = 1;
        // This frame brings game time to 1.5, and only now is the level expected to be loaded.
        Engine.RunFrame(0.5f);
        Assert.Equal("Hub", Application.loadedLevelName);
    }

    [Fact]
    public void AClickRaisesHandleButtonTriggered() {

        NoButton tButton = Make<NoButton>("Button");
        tButton.gameObject.SetActive(true);
        int tClicks = 0;
        // The handler is added after activation. The click reaches the private OnMouseUpAsButton
        // because the stub's Send also looks up non-public methods.
        tButton.HandleButtonTriggered += () => ++tClicks;

        tButton.gameObject.SendMessage("OnMouseUpAsButton");
        Assert.Equal(1, tClicks);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void HighlightIsATintedCopyOfTheBackgroundShownForItsTimeAfterAClick(bool inIsSliced) {

        GameObject tPanel = new GameObject("Panel");
        GameObject tBackground = new GameObject("Background");
        tBackground.transform.parent = tPanel.transform;
        tBackground.transform.position = new Vector3(1, 2, 3);
        tk2dBaseSprite tSprite = inIsSliced ? tBackground.AddComponent<tk2dSlicedSprite>() : tBackground.AddComponent<tk2dSprite>();

        NoButtonHighlight tHighlight = Make<NoButtonHighlight>("Button");
        tHighlight.mButtonBackground = tBackground;
        tHighlight.mColor = new Color(1, 0, 0, 1);
        tHighlight.mOffset = -0.5f;
        tHighlight.mTime = 0.5f;
        tHighlight.gameObject.SetActive(true);

        // Index 1 because the background is the panel's only earlier child. The copy's z is
        // expected to be 3 + (-0.5) = 2.5.
        GameObject tCopy = tPanel.transform.GetChild(1).gameObject;
        Assert.Equal("Highlight", tCopy.name);
        Assert.Equal(new Vector3(1, 2, 2.5f), tCopy.transform.position);
        Assert.Equal(tSprite.GetType(), tCopy.GetComponent<tk2dBaseSprite>().GetType());
        Assert.Equal(new Color(1, 0, 0, 1), tCopy.GetComponent<tk2dBaseSprite>().color);
        // The original stays white, so tinting the copy must not reach the background's sprite.
        Assert.Equal(Color.white, tSprite.color);
        Assert.False(tCopy.activeSelf);

        tHighlight.gameObject.SendMessage("OnMouseUpAsButton");
        // With mTime 0.5, the copy is expected to show after 0.25 seconds and to hide again at
        // 0.5.
        Engine.RunFrame(0.25f);
        Assert.True(tCopy.activeSelf);
        Engine.RunFrame(0.25f);
        Assert.False(tCopy.activeSelf);
    }

    [Theory]
    [InlineData(false, "1234567")]
    [InlineData(true, "1,234,567")]
    public void SetTextSetsTheTextCommaGroupedWhenAsked(bool inIsCommaSeperated, string inExpected) {

        NoDynamicTextMesh tText = Make<NoDynamicTextMesh>("Coins");
        tText.mIsCommaSeperated = inIsCommaSeperated;
        tText.gameObject.SetActive(true);

        tText.SetText("1234567");
        Assert.Equal(inExpected, tText.GetComponent<tk2dTextMesh>().text);
    }

    /// <summary>
    /// For "999" the only slot would be index 0, which the loop excludes. For "-1234" the sign
    /// moves the stop, so the comma lands at index 2. An empty string skips the loop.
    /// </summary>
    [Theory]
    [InlineData("999", "999")]
    [InlineData("-1234", "-1,234")]
    [InlineData("", "")]
    public void CommaSeperatedValueKeepsTheSignAndShortNumbers(string inValue, string inExpected) {

        Assert.Equal(inExpected, NoUtil.GetComaSeperatedValue(inValue));
    }

    /// <summary>
    /// With orthographicSize 5, aspect 1.5 and halfTargetHeight 20, the first row fits 0.5 × 2 × 20
    /// × 5 × 1.5 = 150 and 0.25 × 2 × 20 × 5 = 50. An unset axis, or no active camera, keeps the
    /// preset 7 or 9.
    /// </summary>
    [Theory]
    [InlineData(true, true, true, 150, 50)]
    [InlineData(true, false, true, 150, 9)]
    [InlineData(true, true, false, 7, 9)]
    public void SlicedSpriteIsSizedFromTheScreenSpaceCameraOnEachAxisSet(bool inIsXScreen, bool inIsYScreen, bool inHasCamera, int inX, int inY) {

        NoScreenSpaceCamera tCamera = Make<NoScreenSpaceCamera>("Camera");
        tCamera.GetComponent<Camera>().orthographicSize = 5;
        tCamera.GetComponent<Camera>().aspect = 1.5f;
        // When inHasCamera is false the camera object stays inactive, and the stub's
        // FindObjectOfType skips inactive objects.
        tCamera.gameObject.SetActive(inHasCamera);

        NoScreenSpaceSlicedSprite tPanel = Make<NoScreenSpaceSlicedSprite>("Panel");
        tk2dSlicedSprite tSprite = tPanel.GetComponent<tk2dSlicedSprite>();
        tSprite.Collection = new tk2dSpriteCollectionData { halfTargetHeight = 20 };
        tSprite.dimensions = new Vector2(7, 9);
        tPanel.mSize = new Vector2(0.5f, 0.25f);
        tPanel.mIsXScreen = inIsXScreen;
        tPanel.mIsYScreen = inIsYScreen;
        tPanel.gameObject.SetActive(true);

        Engine.RunFrame(0.1f);
        Assert.Equal(new Vector2(inX, inY), tSprite.dimensions);
    }
}
