public static class CheckTexturesLoaded {

	//textures loaded with the scene
	public static void Show() {
	}
}
