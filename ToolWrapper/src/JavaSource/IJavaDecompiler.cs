namespace ToolWrapper.JavaSource {
	/// <summary>
	/// Represents a Java decompiler.
	/// <para>A decompiler has the public capability of decompiling binary class files to source code.</para>
	/// </summary>
	interface IJavaDecompiler {
		/// <summary>
		/// Decompiles all the .class files in the given .jar, and outputs the results in the specified folder.
		/// </summary>
		/// <param name="jarPath">The path to the .jar containing the Java application.</param>
		/// <param name="targetPath">The path where the source code for the given JAR should be exported to.</param>
		/// <returns>true if decompilation was successful. false otherwise.</returns>
		bool DecompileJar(string jarPath, string targetPath);
	}
}
