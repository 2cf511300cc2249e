/* Stand-in for kernel32's GetPrivateProfileString and WritePrivateProfileString, which src/IniFile.cs
 * calls through DllImport("kernel32.dll"). The build compiles it with gcc into kernel32.dll.so, the
 * name under which .NET on Linux finds that library. Windows' rules: sections and keys match without
 * regard to case, values are trimmed, a missing file, section or key gives the default, the result
 * is cut to nSize-1 characters; a write creates the file, the section or the key as needed. */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define LINE_MAX_LEN 4096

/* Cuts white space, the line end included, from both ends of s, in place. */
static char *trim(char *s)
{
	char *e;
	while (isspace((unsigned char)*s))
		s++;
	e = s + strlen(s);
	while (e > s && isspace((unsigned char)e[-1]))
		*--e = '\0';
	return s;
}

/* The section name of a "[name]" line, else NULL; the line is changed in place. */
static char *section_name(char *s)
{
	char *end;
	if (*s != '[')
		return NULL;
	if ((end = strchr(s, ']')) != NULL)
		*end = '\0';
	return trim(s + 1);
}

/* The key of a "key=value" line, else NULL; *value points at the trimmed value. */
static char *key_name(char *s, char **value)
{
	char *eq = strchr(s, '=');
	if (eq == NULL)
		return NULL;
	*eq = '\0';
	*value = trim(eq + 1);
	return trim(s);
}

int GetPrivateProfileString(const char *app, const char *key, const char *def, char *ret, int size, const char *file)
{
	char line[LINE_MAX_LEN], *s, *name, *value = NULL, *found = NULL;
	int in_section = 0, n;
	FILE *f = fopen(file, "r");
	if (f != NULL)
	{
		while (found == NULL && fgets(line, sizeof line, f) != NULL)
		{
			s = trim(line);
			if ((name = section_name(s)) != NULL)
				in_section = strcasecmp(name, app) == 0;
			else if (in_section && (name = key_name(s, &value)) != NULL && strcasecmp(name, key) == 0)
				found = value;
		}
		fclose(f);
	}
	if (size <= 0)
		return 0;
	if (found == NULL)
	{
		strncpy(line, def != NULL ? def : "", sizeof line - 1);
		line[sizeof line - 1] = '\0';
		found = trim(line);
	}
	n = (int)strlen(found);
	if (n > size - 1)
		n = size - 1;
	memcpy(ret, found, n);
	ret[n] = '\0';
	return n;
}

int WritePrivateProfileString(const char *app, const char *key, const char *value, const char *file)
{
	char **lines = NULL, buf[LINE_MAX_LEN], *s, *name, *old;
	size_t count = 0, i;
	long section = -1, found = -1, last = -1;
	FILE *f = fopen(file, "r");
	if (f != NULL)
	{
		while (fgets(buf, sizeof buf, f) != NULL)
		{
			buf[strcspn(buf, "\r\n")] = '\0';
			lines = realloc(lines, (count + 1) * sizeof *lines);
			lines[count++] = strdup(buf);
		}
		fclose(f);
	}
	/* found: the key's line; last: the section's last line that is not blank. */
	for (i = 0; i < count && found < 0; i++)
	{
		strcpy(buf, lines[i]);
		s = trim(buf);
		if ((name = section_name(s)) != NULL)
		{
			if (section >= 0)
				break;
			if (strcasecmp(name, app) == 0)
				section = last = (long)i;
		}
		else if (section >= 0 && *s != '\0')
		{
			last = (long)i;
			if ((name = key_name(s, &old)) != NULL && strcasecmp(name, key) == 0)
				found = (long)i;
		}
	}
	if ((f = fopen(file, "w")) == NULL)
		return 0;
	for (i = 0; i < count; i++)
	{
		if ((long)i == found)
			fprintf(f, "%s=%s\n", key, value);
		else
			fprintf(f, "%s\n", lines[i]);
		if ((long)i == last && found < 0)
			fprintf(f, "%s=%s\n", key, value);
		free(lines[i]);
	}
	if (section < 0)
		fprintf(f, "[%s]\n%s=%s\n", app, key, value);
	free(lines);
	fclose(f);
	return 1;
}
