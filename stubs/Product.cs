// Stand-in for the maker's product library that src/IniFile.cs imports (namespace Alfatech.Common):
// only the product's current environment folder, taken from the environment variable
// CP_DIM_ENV_DIR. Unset, there is no folder and IniFile falls back to the ini beside CP_DIM.dll.
using System;

namespace Alfatech.Common
{
	public class Product
	{
		public static Product getCurProd() => new Product();
		public ProductEnvironment getLastEnv() => new ProductEnvironment();
	}

	public class ProductEnvironment
	{
		public EnvironmentLocation EnvLocation { get; } = new EnvironmentLocation();
	}

	public class EnvironmentLocation
	{
		public string Directory => Environment.GetEnvironmentVariable("CP_DIM_ENV_DIR") ?? "";
	}
}
