/*
 * Stand-in for the native CommonBralavia library, which can't be had. It exports the six
 * functions that CommonBralaviaWrapper imports, cdecl and with the wrapper's marshalling, and does
 * their work on local folders and files: it shuts nothing down, and each "FTP repository" is a
 * folder. Relative paths are taken from the current folder.
 * Results: 0 success, 1 wrong m_control_block, 2 not there, 3 check failed.
 */
#include <limits.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <sys/stat.h>
#include <unistd.h>

#define RC_OK             0
#define RC_BAD_SIZE       1
#define RC_NOT_THERE      2
#define RC_CHECK_FAILED   3

#define UNITS(a)          (sizeof (a) / sizeof (a)[0])

extern char **environ;

/* Mirrors src/DataTypes: strings are inline UTF-16 arrays of the sizes given there. */
typedef struct
{
  int32_t   m_control_block;
  int32_t   m_client_id;
  int32_t   m_build;
  int32_t   m_terminal_type;
  uint16_t  m_repository1[260];
  uint16_t  m_repository2[260];
} TYPE_FTP_SOFT_PARAMS;

typedef struct
{
  int32_t   m_control_block;
  int32_t   m_client_id;
  int32_t   m_build;
  int32_t   m_database_common_build;
  int32_t   m_database_client_build;
  uint16_t  m_version[19];
  uint16_t  m_company_name[131];
  uint16_t  m_copyright[131];
} TYPE_MODULE_ABOUT;

typedef int (*FILE_ACTION)(const char *from, const char *to);

/* UTF-16 field (null-terminated or full) to a UTF-8 string. */
static void from_utf16(const uint16_t *in, size_t units, char *out, size_t outSize)
{
  static const unsigned char lead[] = { 0, 0, 0xC0, 0xE0, 0xF0 };
  size_t i = 0, o = 0;

  while (i < units && in[i] != 0 && o + 4 < outSize)
  {
    uint32_t c = in[i++];
    if (c >= 0xD800 && c < 0xDC00 && i < units && in[i] >= 0xDC00 && in[i] < 0xE000)
    {
      c = 0x10000 + ((c - 0xD800) << 10) + (in[i++] - 0xDC00);
    }
    int n = (c < 0x80) ? 1 : (c < 0x800) ? 2 : (c < 0x10000) ? 3 : 4;
    for (int k = n - 1; k > 0; k--)
    {
      out[o + k] = (char)(0x80 | (c & 0x3F));
      c >>= 6;
    }
    out[o] = (char)(lead[n] | c);
    o += n;
  }
  out[o] = 0;
}

/* UTF-8 string to a UTF-16 field of units elements, cut so that its null terminator fits. */
static void to_utf16(const char *in, uint16_t *out, size_t units)
{
  const unsigned char *s = (const unsigned char *)in;
  size_t o = 0;

  while (*s != 0 && o + 1 < units)
  {
    uint32_t c = *s++;
    int extra = (c >= 0xF0) ? 3 : (c >= 0xE0) ? 2 : (c >= 0xC0) ? 1 : 0;
    if (extra > 0)
    {
      c &= 0x3F >> extra;
    }
    while (extra-- > 0 && (*s & 0xC0) == 0x80)
    {
      c = (c << 6) | (*s++ & 0x3F);
    }
    if (c >= 0x10000)
    {
      if (o + 2 >= units)
      {
        break;
      }
      c -= 0x10000;
      out[o++] = (uint16_t)(0xD800 | (c >> 10));
      c = 0xDC00 | (c & 0x3FF);
    }
    out[o++] = (uint16_t)c;
  }
  out[o] = 0;
}

static int copy_file(const char *from, const char *to)
{
  FILE *in, *out;
  char buffer[8192];
  size_t n;
  int rc = -1;

  if ((in = fopen(from, "rb")) == NULL)
  {
    return -1;
  }
  if ((out = fopen(to, "wb")) != NULL)
  {
    rc = 0;
    while ((n = fread(buffer, 1, sizeof buffer, in)) > 0)
    {
      if (fwrite(buffer, 1, n, out) != n)
      {
        rc = -1;
      }
    }
    if (ferror(in) || fclose(out) != 0)
    {
      rc = -1;
    }
  }
  fclose(in);
  return rc;
}

static int move_file(const char *from, const char *to)
{
  return (rename(from, to) == 0 || (copy_file(from, to) == 0 && unlink(from) == 0)) ? 0 : -1;
}

/* Runs action (when given) on every regular file of folder, with its name joined to target.
   Gives the number of files, or -1 when the folder can't be read or an action fails. */
static int for_each_file(const char *folder, const char *target, FILE_ACTION action)
{
  DIR *dir;
  struct dirent *entry;
  struct stat info;
  char from[PATH_MAX], to[PATH_MAX];
  int count = 0;

  if ((dir = opendir(folder)) == NULL)
  {
    return -1;
  }
  while (count >= 0 && (entry = readdir(dir)) != NULL)
  {
    snprintf(from, sizeof from, "%s/%s", folder, entry->d_name);
    if (stat(from, &info) != 0 || !S_ISREG(info.st_mode))
    {
      continue;
    }
    snprintf(to, sizeof to, "%s/%s", target, entry->d_name);
    count = (action == NULL || action(from, to) == 0) ? count + 1 : -1;
  }
  closedir(dir);
  return count;
}

/* Shuts nothing down: records the requested type as one line of SystemShutdown.log. */
uint32_t Common_SystemShutdown(uint32_t shutdownType)
{
  FILE *log;
  int failed;

  if ((log = fopen("SystemShutdown.log", "a")) == NULL)
  {
    return 1;
  }
  failed = fprintf(log, "%u\n", shutdownType) < 0;
  return (fclose(log) != 0 || failed) ? 1 : RC_OK;
}

/* Copies <repository>/<client>/<terminal type>/<build>/ into ReleaseCandidate, from the first
   repository that holds it. */
int32_t Common_ProcessFtpSoft(TYPE_FTP_SOFT_PARAMS *pFtpParams)
{
  const uint16_t *repositories[] = { pFtpParams->m_repository1, pFtpParams->m_repository2 };
  char repository[260 * 3 + 1], folder[PATH_MAX];
  struct stat info;

  if (pFtpParams->m_control_block != (int32_t)sizeof *pFtpParams)
  {
    return RC_BAD_SIZE;
  }
  for (size_t i = 0; i < UNITS(repositories); i++)
  {
    from_utf16(repositories[i], UNITS(pFtpParams->m_repository1), repository, sizeof repository);
    snprintf(folder, sizeof folder, "%s/%d/%d/%d", repository, pFtpParams->m_client_id,
             pFtpParams->m_terminal_type, pFtpParams->m_build);
    if (repository[0] != 0 && stat(folder, &info) == 0 && S_ISDIR(info.st_mode))
    {
      mkdir("ReleaseCandidate", 0777);
      return (for_each_file(folder, "ReleaseCandidate", copy_file) >= 0) ? RC_OK : RC_NOT_THERE;
    }
  }
  return RC_NOT_THERE;
}

int32_t Common_NewReleaseCandidateInstalled(const char *path)
{
  return for_each_file(path, "", NULL) > 0;
}

/* Moves the candidate's files into the current folder, then starts programToStart through
   /bin/sh without waiting. */
int32_t Common_ProcessReleaseCandidate(const char *path, const char *programToStart)
{
  char *arguments[] = { "sh", "-c", (char *)programToStart, NULL };
  pid_t pid;

  if (for_each_file(path, ".", move_file) < 0)
  {
    return 0;
  }
  if (programToStart == NULL || programToStart[0] == 0)
  {
    return 1;
  }
  return posix_spawn(&pid, "/bin/sh", NULL, NULL, arguments, environ) == 0;
}

/* Reads <moduleName>.about, lines key=value, into the struct. */
int32_t CommonBase_VersionGetModuleVersion(const char *moduleName, TYPE_MODULE_ABOUT *pModuleAbout)
{
  char fileName[PATH_MAX], line[1024], *value;
  FILE *file;

  if (pModuleAbout->m_control_block != (int32_t)sizeof *pModuleAbout)
  {
    return RC_BAD_SIZE;
  }
  snprintf(fileName, sizeof fileName, "%s.about", moduleName);
  if ((file = fopen(fileName, "r")) == NULL)
  {
    return RC_NOT_THERE;
  }
  while (fgets(line, sizeof line, file) != NULL)
  {
    line[strcspn(line, "\r\n")] = 0;
    if ((value = strchr(line, '=')) == NULL)
    {
      continue;
    }
    *value++ = 0;
    if (strcmp(line, "version") == 0)
      to_utf16(value, pModuleAbout->m_version, UNITS(pModuleAbout->m_version));
    else if (strcmp(line, "company_name") == 0)
      to_utf16(value, pModuleAbout->m_company_name, UNITS(pModuleAbout->m_company_name));
    else if (strcmp(line, "copyright") == 0)
      to_utf16(value, pModuleAbout->m_copyright, UNITS(pModuleAbout->m_copyright));
    else if (strcmp(line, "client_id") == 0)
      pModuleAbout->m_client_id = atoi(value);
    else if (strcmp(line, "build") == 0)
      pModuleAbout->m_build = atoi(value);
    else if (strcmp(line, "database_common_build") == 0)
      pModuleAbout->m_database_common_build = atoi(value);
    else if (strcmp(line, "database_client_build") == 0)
      pModuleAbout->m_database_client_build = atoi(value);
  }
  fclose(file);
  return RC_OK;
}

int32_t CommonBase_VersionCheckModuleVersion(const char *moduleName, TYPE_MODULE_ABOUT *pModuleAbout)
{
  (void)moduleName;
  if (pModuleAbout->m_control_block != (int32_t)sizeof *pModuleAbout)
  {
    return RC_BAD_SIZE;
  }
  if (pModuleAbout->m_client_id == 0 || pModuleAbout->m_build == 0 || pModuleAbout->m_version[0] == 0)
  {
    return RC_CHECK_FAILED;
  }
  return RC_OK;
}
