public static class CheckTexturesLoaded {

	//textures are loaded with the scene here, so there is nothing left to wait for or show
	public static void Show() {
	}
}
